/*
 * Lets the user pick a serial port, then asks serialportform to probe it for the sensor and scan
 * for networks while outerwin shows its wait page. If both steps succeed, the port is stored in
 * globalclass.commport and outerwin moves on to the network page. Otherwise a message on this page
 * says which step failed.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 1: finds the sensor on the chosen port (#AK) and reads its type, firmware, MAC
    /// and the networks it can see.
    /// </summary>
    public partial class connect : Form
    {
        private outerwin m_parent;
        private serialportform m_sport;

        public connect(outerwin frm1, serialportform sport)
        {
            InitializeComponent();
            m_parent = frm1;
            m_sport = sport;
            // The port list is read once, when the page is built. With no ports the box stays
            // empty, and Connect then probes an empty name.
            portbox.Items.AddRange(SerialPort.GetPortNames());
            if (portbox.Items.Count > 0)
            {
                portbox.SelectedIndex = 0;
            }
        }

        private void nextbutton_Click(object sender, EventArgs e)
        {
            string port = portbox.Text.Trim();
            statuslabel.Text = "";
            m_parent.showmodal();
            bool found = m_sport.runPluginTest(port);
            // The && means the scan runs only when the probe found a sensor. So a false scanned is
            // reported only when found is true.
            bool scanned = found && m_sport.runNetworkScan();
            m_parent.hidemodal();
            if (!found)
            {
                statuslabel.Text = "No sensor answered on " + port + ". Check that it is plugged in and that the right port is chosen, then try again.";
            }
            else if (!scanned)
            {
                statuslabel.Text = "The sensor on " + port + " could not read its details or find a WiFi network. Please try again.";
            }
            else
            {
                // The port is shared only after both steps pass, so later pages never see a port
                // that failed.
                globalclass.commport = port;
                m_parent.shownetworks();
            }
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            m_parent.cancelit();
        }
    }
}
