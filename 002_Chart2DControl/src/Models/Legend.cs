/*
 * Builds the chart's legend and value read-out from a DataCollection2Y, and feeds check box
 * changes back into the series. AddLegend clears the panel and CheckBoxes. For each series it then
 * adds the series' own entry, followed by one entry for each alarm whose flag is set. Each check
 * box's Tag is either the series itself or an AlarmTag naming the alarm. CheckBox_Changed uses
 * that Tag to flip the matching visibility flag, then asks the parent view model to refresh.
 * AddResults, ShowResults and RemoveResults only act on the labels that InitialiseResultLabels
 * made, so they have nothing to act on before it runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Chart2DControl.ViewModels;

namespace Chart2DControl.Models
{
    /// <summary>
    /// The legend (an entry with a check box per series and per alarm line; unticking one hides
    /// it) and the value read-out labels: [0] the time, [1] a spacer, [i + 2] series i.
    /// </summary>
    public class Legend
    {
        /// <summary>
        /// Gives the redraw after a check box change, and the chart style that formats the read-out
        /// times.
        /// </summary>
        private Chart2DViewModel m_parent;

        public Legend(Chart2DViewModel parent)
        {
            m_parent = parent;
            CheckBoxes = new List<CheckBox>();
            LabelResults = new List<TextBlock>();
            // Starts as shown; Chart2DControlLib overwrites it through ApplyOptions after each
            // Open.
            IsShowCheckBoxes = true;
        }

        public List<CheckBox> CheckBoxes { get; private set; }
        public List<TextBlock> LabelResults { get; private set; }
        /// <summary>
        /// The check boxes always exist; this only decides whether they are shown.
        /// </summary>
        public bool IsShowCheckBoxes { get; set; }

        /// <summary>
        /// Clearing first keeps CheckBoxes in step with the panel, so a rebuild never leaves
        /// duplicate entries. Entries for each series come in this order: series, Y low, Y high, Y
        /// low 2, Y high 2, Y2 low, Y2 high, Y2 low 2, Y2 high 2.
        /// </summary>
        public void AddLegend(WrapPanel legendPanel, DataCollection2Y dc)
        {
            legendPanel.Children.Clear();
            CheckBoxes.Clear();
            foreach (DataSeries2Y ds in dc.DataList)
            {
                AddEntry(legendPanel, ds.SeriesName, ds.LineColor, ds.LinePattern, ds.Visible, ds);
                AddAlarmEntry(legendPanel, ds.IsLowAlarm, ds.LowAlarmName, ds.LowAlarmColor, ds.LowAlarmPattern, ds.IsLowAlarmVisible, AlarmVisibleEvent.YLow, ds);
                AddAlarmEntry(legendPanel, ds.IsHighAlarm, ds.HighAlarmName, ds.HighAlarmColor, ds.HighAlarmPattern, ds.IsHighAlarmVisible, AlarmVisibleEvent.YHigh, ds);
                // The second Y pair is drawn in green, whatever LowAlarmColor2 and HighAlarmColor2
                // hold.
                AddAlarmEntry(legendPanel, ds.IsLowAlarm2, ds.LowAlarmName2, Brushes.Green, ds.LowAlarmPattern2, ds.IsLowAlarmVisible2, AlarmVisibleEvent.YLow2, ds);
                AddAlarmEntry(legendPanel, ds.IsHighAlarm2, ds.HighAlarmName2, Brushes.Green, ds.HighAlarmPattern2, ds.IsHighAlarmVisible2, AlarmVisibleEvent.YHigh2, ds);
                AddAlarmEntry(legendPanel, ds.IsY2LowAlarm, ds.Y2LowAlarmName, ds.Y2LowAlarmColor, ds.Y2LowAlarmPattern, ds.IsY2LowAlarmVisible, AlarmVisibleEvent.Y2Low, ds);
                AddAlarmEntry(legendPanel, ds.IsY2HighAlarm, ds.Y2HighAlarmName, ds.Y2HighAlarmColor, ds.Y2HighAlarmPattern, ds.IsY2HighAlarmVisible, AlarmVisibleEvent.Y2HIgh, ds);
                AddAlarmEntry(legendPanel, ds.IsY2LowAlarm2, ds.Y2LowAlarmName2, ds.Y2LowAlarmColor2, ds.Y2LowAlarmPattern2, ds.IsY2LowAlarmVisible2, AlarmVisibleEvent.Y2Low2, ds);
                AddAlarmEntry(legendPanel, ds.IsY2HighAlarm2, ds.Y2HighAlarmName2, ds.Y2HighAlarmColor2, ds.Y2HighAlarmPattern2, ds.IsY2HighAlarmVisible2, AlarmVisibleEvent.Y2High2, ds);
            }
        }

        /// <summary>
        /// Alarms whose flag is off are skipped. The AlarmTag carries both the alarm and its
        /// series, because one series can own up to eight alarm entries.
        /// </summary>
        private void AddAlarmEntry(WrapPanel panel, bool isAlarm, string name, Brush color, LinePatternEnum pattern, bool visible, AlarmVisibleEvent ae, DataSeries2Y ds)
        {
            if (isAlarm)
            {
                AlarmTag tag = new AlarmTag();
                tag.ae = ae;
                tag.ds = ds;
                AddEntry(panel, name, color, pattern, visible, tag);
            }
        }

        /// <summary>
        /// An entry is a check box, a 24-pixel sample line and the name. The sample is 2 thick, so
        /// Dash shows as 14 on and 6 off. The check box is created and hooked even when hidden, so
        /// CheckBoxes holds one per entry.
        /// </summary>
        private void AddEntry(WrapPanel panel, string name, Brush color, LinePatternEnum pattern, bool visible, object tag)
        {
            CheckBox cb = new CheckBox();
            // IsChecked is set before the handlers are attached, so building the legend does not
            // fire CheckBox_Changed or start a refresh.
            cb.IsChecked = visible;
            cb.Tag = tag;
            cb.VerticalAlignment = VerticalAlignment.Center;
            cb.Visibility = IsShowCheckBoxes ? Visibility.Visible : Visibility.Collapsed;
            cb.Checked += CheckBox_Changed;
            cb.Unchecked += CheckBox_Changed;
            CheckBoxes.Add(cb);

            Line line = new Line();
            line.X2 = 24;
            line.Stroke = color;
            line.StrokeThickness = 2;
            line.StrokeDashArray = DataSeries2Y.DashArray(pattern);
            line.Margin = new Thickness(4, 0, 4, 0);
            line.VerticalAlignment = VerticalAlignment.Center;

            TextBlock text = new TextBlock();
            text.Text = name;
            text.VerticalAlignment = VerticalAlignment.Center;

            StackPanel entry = new StackPanel();
            entry.Orientation = Orientation.Horizontal;
            entry.Margin = new Thickness(0, 2, 12, 2);
            entry.Children.Add(cb);
            entry.Children.Add(line);
            entry.Children.Add(text);
            panel.Children.Add(entry);
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            // AddEntry only ever gets a DataSeries2Y for a series entry or an AlarmTag for an
            // alarm entry, so exactly one of the two casts below succeeds.
            CheckBox cb = (CheckBox)sender;
            // IsChecked is a nullable bool; anything but true, including the indeterminate null,
            // counts as hidden.
            bool on = cb.IsChecked == true;
            DataSeries2Y ds = cb.Tag as DataSeries2Y;
            AlarmTag alarm = cb.Tag as AlarmTag;
            if (ds != null)
            {
                ds.Visible = on;
            }
            else
            {
                switch (alarm.ae)
                {
                    case AlarmVisibleEvent.YLow: alarm.ds.IsLowAlarmVisible = on; break;
                    case AlarmVisibleEvent.YHigh: alarm.ds.IsHighAlarmVisible = on; break;
                    case AlarmVisibleEvent.YLow2: alarm.ds.IsLowAlarmVisible2 = on; break;
                    case AlarmVisibleEvent.YHigh2: alarm.ds.IsHighAlarmVisible2 = on; break;
                    case AlarmVisibleEvent.Y2Low: alarm.ds.IsY2LowAlarmVisible = on; break;
                    case AlarmVisibleEvent.Y2HIgh: alarm.ds.IsY2HighAlarmVisible = on; break;
                    case AlarmVisibleEvent.Y2Low2: alarm.ds.IsY2LowAlarmVisible2 = on; break;
                    case AlarmVisibleEvent.Y2High2: alarm.ds.IsY2HighAlarmVisible2 = on; break;
                }
            }
            // Calls the same Refresh(false) that Chart2DControlLib uses on a resize, so the change
            // shows without waiting for another event.
            m_parent.Refresh(false);
        }

        /// <summary>
        /// New, empty read-out labels for the time and each series, in the series' colours.
        /// </summary>
        public void InitialiseResultLabels(StackPanel resultsPanel, DataCollection2Y dc)
        {
            // Clears both the panel and the list, so a second call builds a fresh set. Label i + 2
            // matches series i because both follow the order of DataList.
            resultsPanel.Children.Clear();
            LabelResults.Clear();
            LabelResults.Add(new TextBlock());
            LabelResults.Add(new TextBlock());
            // The spacer is a fixed 20-pixel empty block between the time and the values.
            LabelResults[1].Width = 20;
            foreach (DataSeries2Y ds in dc.DataList)
            {
                TextBlock label = new TextBlock();
                // Each value label takes its series' line colour, so it matches the legend entry.
                label.Foreground = ds.LineColor;
                label.Margin = new Thickness(0, 0, 16, 0);
                LabelResults.Add(label);
            }
            foreach (TextBlock label in LabelResults)
            {
                resultsPanel.Children.Add(label);
            }
        }

        /// <summary>
        /// Without a data line the read-out shows the visible time span and no values.
        /// </summary>
        public void AddResults(StackPanel resultsPanel, DataCollection2Y dc, double xMin, double xMax)
        {
            // Every label is blanked first, so values shown for an earlier position do not linger.
            for (int i = 0; i < LabelResults.Count; i++)
            {
                LabelResults[i].Text = "";
            }
            // ChartStyle is null before a chart is open, and then only the blanking happens.
            // Otherwise both ends are formatted by XFullMajorText and joined as "start - end".
            if (LabelResults.Count > 0 && m_parent.ChartStyle != null)
            {
                LabelResults[0].Text = m_parent.ChartStyle.XFullMajorText(xMin) + " - " + m_parent.ChartStyle.XFullMajorText(xMax);
            }
        }

        /// <summary>
        /// Only visibility changes here; the label text is left as it is.
        /// </summary>
        public void ShowResults(StackPanel resultsPanel)
        {
            resultsPanel.Visibility = Visibility.Visible;
            foreach (TextBlock label in LabelResults)
            {
                label.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Empties the read-out; the canvas may be null while a chart is being opened.
        /// </summary>
        public void RemoveResults(Canvas chartCanvas)
        {
            // The labels are kept and only emptied, so AddResults can fill them again without a
            // new InitialiseResultLabels.
            foreach (TextBlock label in LabelResults)
            {
                label.Text = "";
            }
        }
    }
}
