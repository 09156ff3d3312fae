using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class wifisuccess : Form
    {
        public wifisuccess(outerwin o)
        {
        }
    }
}
