using System;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 2: the networks the sensor found (globalclass.networksfound, each
    /// "SSID,security,signal bars,channel"); the chosen one sets ssid, security and channel.
    /// </summary>
    public partial class networks : Form
    {
        private outerwin m_parent;

        public networks(outerwin frm1, serialportform sport, connect con)
        {
            InitializeComponent();
            m_parent = frm1;
            // The port step is done; its page is kept out of the way until the set-up closes.
            con.Hide();
            networklist.Columns.Add("Network", 250);
            networklist.Columns.Add("Security", 100);
            networklist.Columns.Add("Signal (of 5)", 100);
            foreach (string found in globalclass.networksfound)
            {
                string[] f = found.Split(',');
                ListViewItem item = new ListViewItem(new string[] { f[0], f[1], f[2] });
                item.Tag = f;
                networklist.Items.Add(item);
            }
        }

        private void nextbutton_Click(object sender, EventArgs e)
        {
            if (networklist.SelectedItems.Count == 0)
            {
                statuslabel.Text = "Please choose a network.";
                return;
            }
            string[] f = (string[])networklist.SelectedItems[0].Tag;
            globalclass.ssid = f[0];
            globalclass.security = f[1];
            globalclass.channel = f[3];
            m_parent.showsettings();
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            m_parent.cancelit();
        }
    }
}
