using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace Chart2DControl.Models
{
    /// <summary>
    /// A canvas that also hosts DrawingVisuals (the series lines, the data line and the selection
    /// box) as its own visual children. Its transparent background takes the mouse.
    /// </summary>
    public class DrawingCanvas : Canvas
    {
        private readonly List<Visual> m_visuals = new List<Visual>();

        public DrawingCanvas()
        {
            Background = Brushes.Transparent;
        }

        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + m_visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            int count = base.VisualChildrenCount;
            return index < count ? base.GetVisualChild(index) : m_visuals[index - count];
        }

        public void AddVisual(Visual visual)
        {
            m_visuals.Add(visual);
            AddVisualChild(visual);
            AddLogicalChild(visual);
        }

        /// <summary>
        /// A visual that is not on the canvas is ignored.
        /// </summary>
        public void DeleteVisual(Visual visual)
        {
            if (m_visuals.Remove(visual))
            {
                RemoveVisualChild(visual);
                RemoveLogicalChild(visual);
            }
        }
    }
}
