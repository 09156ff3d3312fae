using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class wifisensorset : Form
    {
        public wifisensorset(outerwin o)
        {
        }
    }
}
