using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class sensorset2 : Form
    {
        public sensorset2(outerwin o)
        {
        }
    }
}
