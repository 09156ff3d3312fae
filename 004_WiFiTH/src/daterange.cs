using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class daterange : Form
    {
        public daterange(outerwin o, long sensorid)
        {
        }
    }
}
