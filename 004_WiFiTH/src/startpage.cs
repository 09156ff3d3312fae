using System;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// The page shown at start: set up a new sensor, see the sensor list or run the updater.
    /// </summary>
    public partial class startpage : Form
    {
        private outerwin m_parent;

        public startpage(outerwin frm1)
        {
            InitializeComponent();
            m_parent = frm1;
            titlelabel.Text = Config.softwarename;
        }

        private void newsensorbutton_Click(object sender, EventArgs e)
        {
            m_parent.showconnect();
        }

        private void sensorlistbutton_Click(object sender, EventArgs e)
        {
            m_parent.showexisting();
        }

        private void updatebutton_Click(object sender, EventArgs e)
        {
            m_parent.loadUpdate();
        }
    }
}
