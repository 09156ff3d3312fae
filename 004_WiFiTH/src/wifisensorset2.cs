using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class wifisensorset2 : Form
    {
        public wifisensorset2(outerwin o)
        {
        }
    }
}
