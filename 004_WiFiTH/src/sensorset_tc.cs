using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class sensorset_tc : Form
    {
        public sensorset_tc(outerwin o)
        {
        }
    }
}
