using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class sensorset : Form
    {
        public sensorset(outerwin o)
        {
        }
    }
}
