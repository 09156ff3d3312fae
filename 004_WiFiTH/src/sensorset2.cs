/*
 * Shows the humidity alarm settings held in globalclass, lets the user edit them and writes them
 * back, then hands control to the parent window. OnLoad fills the controls from globalclass. The
 * Next button checks both levels before it writes anything, so a rejected entry leaves globalclass
 * unchanged. A subclass can override showNext and cancel to change where Next and Cancel lead.
 */
using System;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 5, for the types that measure humidity: the humidity alarms.
    /// </summary>
    public partial class sensorset2 : Form
    {
        protected outerwin m_parent;

        public sensorset2(outerwin frm1)
        {
            InitializeComponent();
            m_parent = frm1;
        }

        /// <summary>
        /// The temperature/humidity types; the type names end in TH or TH+.
        /// </summary>
        public static bool hasHumidity(string sensortype)
        {
            // A null type counts as empty, and upper-casing makes the test case-insensitive, e.g.
            // "wifi-th+" becomes "WIFI-TH+", which ends in "TH+" and gives true.
            string type = (sensortype ?? "").ToUpper();
            return type.EndsWith("TH") || type.EndsWith("TH+");
        }

        protected override void OnLoad(EventArgs e)
        {
            humidmaxalarmbox.Checked = globalclass.humidmaxalarm == 1;
            humidmaxbox.Text = globalclass.humidmax.ToString();
            humidminalarmbox.Checked = globalclass.humidminalarm == 1;
            humidminbox.Text = globalclass.humidmin.ToString();
            humidholdbox.Checked = globalclass.humidalarmhold == 1;
            base.OnLoad(e);
        }

        protected virtual void showNext()
        {
            m_parent.showsuccess();
        }

        protected virtual void cancel()
        {
            m_parent.cancelit();
        }

        private void nextbutton_Click(object sender, EventArgs e)
        {
            float humidmax, humidmin;
            // Both boxes must parse as floats from 0 to 100 inclusive. For example, "101" or "abc"
            // in either box shows the message and returns before any field is written.
            if (!float.TryParse(humidmaxbox.Text, out humidmax) || !float.TryParse(humidminbox.Text, out humidmin) || humidmax < 0 || humidmax > 100 || humidmin < 0 || humidmin > 100)
            {
                statuslabel.Text = "Please enter the humidity alarm levels as numbers from 0 to 100.";
                return;
            }
            // Each alarm flag is stored as 1 or 0, which matches the == 1 test that OnLoad uses to
            // tick the boxes.
            globalclass.humidmaxalarm = humidmaxalarmbox.Checked ? 1 : 0;
            globalclass.humidmax = humidmax;
            globalclass.humidminalarm = humidminalarmbox.Checked ? 1 : 0;
            globalclass.humidmin = humidmin;
            globalclass.humidalarmhold = humidholdbox.Checked ? 1 : 0;
            showNext();
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            cancel();
        }
    }
}
