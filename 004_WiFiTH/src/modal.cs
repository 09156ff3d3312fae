using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// The "please wait" page laid over the window while a long serial call runs.
    /// </summary>
    public partial class modal : Form
    {
        public modal()
        {
            InitializeComponent();
        }
    }
}
