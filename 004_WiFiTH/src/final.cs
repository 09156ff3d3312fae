using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class final : Form
    {
        public final(outerwin o)
        {
        }
    }
}
