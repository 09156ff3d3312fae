/*
 * Collects the network settings for the sensor, stores them in globalclass and then has the sensor
 * join the network over the serial port form. The constructor lists this PC's addresses from
 * NewUDPListener, whose hostips and subnets arrays are read with the same index. Next checks the
 * inputs and writes every address in zero-padded three-digit form. It shows the modal while the
 * join and the settings read run, and moves on to the sensor settings page only if both succeed.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 3: the network key, this PC's address and the sensor's address. The sensor
    /// joins the network (runNetworkTest), then its logging settings are read.
    /// </summary>
    public partial class settings : Form
    {
        private outerwin m_parent;
        private serialportform m_sport;

        public settings(outerwin frm1, serialportform sport)
        {
            InitializeComponent();
            m_parent = frm1;
            m_sport = sport;
            // Any security value other than "none" (in any case) ticks the box. The designer
            // disables the box, so this line alone decides whether a key is asked for.
            securebox.Checked = globalclass.security.ToLower() != "none";
            keybox.Enabled = securebox.Checked;
            NewUDPListener.lookupips();
            if (NewUDPListener.hostips != null)
            {
                for (int i = 0; i < NewUDPListener.hostips.Length; i++)
                {
                    hostbox.Items.Add(NewUDPListener.hostips[i] + " / " + NewUDPListener.subnets[i]);
                    // The first address not starting with "127." is preselected. If every address
                    // is loopback, the check after the loop falls back to the first entry.
                    if (hostbox.SelectedIndex < 0 && !NewUDPListener.hostips[i].StartsWith("127."))
                    {
                        hostbox.SelectedIndex = i;
                    }
                }
                if (hostbox.SelectedIndex < 0 && hostbox.Items.Count > 0)
                {
                    hostbox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Each part as three digits, e.g. 192.168.1.10 gives 192.168.001.010.
        /// </summary>
        private static string threeDigits(string address)
        {
            // Convert.ToInt32 throws on a part that is not a number, and nextbutton_Click catches
            // that and shows its address message.
            return string.Join(".", address.Split('.').Select(o => Convert.ToInt32(o).ToString("D3")));
        }

        private void nextbutton_Click(object sender, EventArgs e)
        {
            statuslabel.Text = "";
            if (hostbox.SelectedIndex < 0)
            {
                statuslabel.Text = "This PC has no network address; please connect it to the router.";
                return;
            }
            if (securebox.Checked && keybox.Text == "")
            {
                statuslabel.Text = "Please enter the network key.";
                return;
            }
            try
            {
                // With DHCP chosen, the sensor address is stored as all zeros instead of being
                // read from the text box.
                globalclass.sensorip = dhcpbutton.Checked ? "000.000.000.000" : threeDigits(sensoripbox.Text.Trim());
            }
            catch
            {
                statuslabel.Text = "Please enter the sensor's address as four numbers, e.g. 192.168.1.50.";
                return;
            }
            // The selected index picks the matching entries in hostips and subnets.
            globalclass.hostip = threeDigits(NewUDPListener.hostips[hostbox.SelectedIndex]);
            globalclass.subnet = threeDigits(NewUDPListener.subnets[hostbox.SelectedIndex]);
            globalclass.password = keybox.Text;
            m_parent.showmodal();
            // Because of the && the settings are read only after a successful join. The modal is
            // hidden before any message is shown.
            bool joined = m_sport.runNetworkTest(securebox, keybox.Text, "1");
            bool read = joined && m_sport.getSensorSettings();
            m_parent.hidemodal();
            if (!joined)
            {
                statuslabel.Text = "The sensor could not join the network." + globalclass.extranet;
            }
            else if (!read)
            {
                statuslabel.Text = "The sensor's settings could not be read. Please try again.";
            }
            else
            {
                m_parent.showsensorset();
            }
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            m_parent.cancelit();
        }
    }
}
