using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class wifisettings : Form
    {
        public wifisettings(outerwin o)
        {
        }
    }
}
