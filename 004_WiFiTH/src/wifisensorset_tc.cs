using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class wifisensorset_tc : Form
    {
        public wifisensorset_tc(outerwin o)
        {
        }
    }
}
