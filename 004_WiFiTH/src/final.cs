using System;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// End of the set-up: shows the first reading the listener takes from the new sensor
    /// (globalclass.tempback and humidback).
    /// </summary>
    public partial class final : Form
    {
        private outerwin m_parent;

        public final(outerwin frm1)
        {
            InitializeComponent();
            m_parent = frm1;
            readingtimer.Enabled = true;
        }

        private void readingtimer_Tick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(globalclass.tempback))
            {
                readingtimer.Enabled = false;
                readinglabel.Text = "First reading from " + globalclass.sensorname + ": " + globalclass.tempback
                    + (sensorset2.hasHumidity(globalclass.sensortype) ? "  " + globalclass.humidback : "");
            }
        }

        private void finishbutton_Click(object sender, EventArgs e)
        {
            m_parent.closeit();
            m_parent.showexisting();
        }
    }
}
