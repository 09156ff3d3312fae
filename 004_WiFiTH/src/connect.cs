using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class connect : Form
    {
        public connect(outerwin o, serialportform s)
        {
        }
    }
}
