namespace Chart2DControl.Models
{
    /// <summary>
    /// Dash patterns of series and alarm lines; Solid draws no dashes.
    /// </summary>
    public enum LinePatternEnum
    {
        Solid,
        Dash,
        Dash2,
        Dot,
        DashDot,
        DashDot2
    }

    /// <summary>
    /// What the mouse does on the chart: show values under a data line, pan, or nothing.
    /// </summary>
    public enum ToolMode
    {
        None,
        Results,
        Hand
    }

    /// <summary>
    /// X axis label format; Auto picks time or date and time from the visible span.
    /// </summary>
    public enum XAxisFormatEnum
    {
        Auto
    }

    /// <summary>
    /// The alarm line a legend check box shows or hides.
    /// </summary>
    public enum AlarmVisibleEvent
    {
        YLow,
        YHigh,
        Y2Low,
        Y2HIgh,
        YLow2,
        YHigh2,
        Y2Low2,
        Y2High2
    }
}
