using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class settings : Form
    {
        public settings(outerwin o, serialportform s)
        {
        }
    }
}
