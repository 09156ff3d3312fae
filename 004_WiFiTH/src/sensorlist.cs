using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class sensorlist : Form
    {
        public sensorlist(outerwin o)
        {
        }
    }
}
