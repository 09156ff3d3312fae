using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class modal : Form
    {
        public modal()
        {
        }
    }
}
