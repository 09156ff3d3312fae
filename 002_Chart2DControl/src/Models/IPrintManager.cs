using System.Windows;
using System.Windows.Controls;

namespace Chart2DControl.Models
{
    /// <summary>
    /// Prints or previews a log file as a chart laid out for the page, with the state of the
    /// on-screen chart (legend, grid, symbols, events, zoom).
    /// </summary>
    public interface IPrintManager
    {
        Window ParentWindow { get; set; }
        Legend Legend { get; set; }
        bool IsPrinting { get; }
        bool IsXGrid { get; set; }
        bool IsYGrid { get; set; }
        bool IsSymbol { get; set; }
        bool IsEvent { get; set; }
        double PrintWidth { get; set; }
        double PrintHeight { get; set; }
        Border PrintVisual { get; }
        void Print(string filePath);
        void PrintPreview(string filePath);
        bool IsZoom { get; set; }
        ZoomRestoreEntry Zoom { get; set; }
    }
}
