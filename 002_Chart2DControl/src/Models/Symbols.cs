/*
 * Draws one point's marker onto a canvas. With SymbolType at its default None, AddSymbol adds
 * nothing; Circle adds a 4 by 4 outlined ellipse centred on the point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LineCharts.Models
{
    /// <summary>
    /// The marker drawn at each point of a polyline series.
    /// </summary>
    public class Symbols
    {
        public enum SymbolTypeEnum
        {
            None,
            Circle
        }

        public Brush BorderColor { get; set; }
        public SymbolTypeEnum SymbolType { get; set; }

        public Symbols()
        {
            BorderColor = Brushes.Black;
        }

        public void AddSymbol(Canvas canvas, Point pt)
        {
            if (SymbolType == SymbolTypeEnum.Circle)
            {
                Ellipse symbol = new Ellipse();
                symbol.Width = 4;
                symbol.Height = 4;
                symbol.Stroke = BorderColor;
                // The point is offset by half the size so the circle centres on it: a point at
                // (100, 50) gets its top-left corner at (98, 48).
                Canvas.SetLeft(symbol, pt.X - 2);
                Canvas.SetTop(symbol, pt.Y - 2);
                canvas.Children.Add(symbol);
            }
        }
    }
}
