using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Chart2DControl.Views
{
    /// <summary>
    /// Shows the document of a print preview; its Print goes through the print manager, which
    /// asks for the printer and redraws the preview for the page chosen.
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        public PrintPreviewWindow(IDocumentPaginatorSource document)
        {
            InitializeComponent();
            DataContext = document;
        }

        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            PrintHelper.m_printManager.Print("");
        }
    }
}
