using Chart2DControl.Models;

namespace Chart2DControl.Views
{
    /// <summary>
    /// The print manager whose preview is open, so the preview window prints through it.
    /// </summary>
    public static class PrintHelper
    {
        public static IPrintManager m_printManager;
    }
}
