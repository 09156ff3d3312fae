using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class success : Form
    {
        public success(outerwin o, serialportform s)
        {
        }
    }
}
