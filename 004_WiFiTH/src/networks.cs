using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class networks : Form
    {
        public networks(outerwin o, serialportform s, connect c)
        {
        }
    }
}
