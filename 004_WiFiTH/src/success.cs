using System;
using System.Globalization;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 6: checks the sensor is still talking, sends the settings (#SC) and records
    /// the sensor (runFinalSave). Retry repeats the recording without resending the settings.
    /// </summary>
    public partial class success : Form
    {
        private outerwin m_parent;
        private serialportform m_sport;

        public success(outerwin frm1, serialportform sport)
        {
            InitializeComponent();
            m_parent = frm1;
            m_sport = sport;
            retrybutton.Visible = false;
            summarylabel.Text = "Name: " + globalclass.sensorname + "\nSample period: " + globalclass.sampleperiod + " seconds\nReadings per transmission: " + globalclass.nosamples
                + "\nNetwork: " + globalclass.ssid + "\n\nPress Save to send these settings to the sensor.";
            // From here the temperatures are held in °C, as the sensor and the data file keep them.
            if (globalclass.tempunit != 1)
            {
                globalclass.tempmax = sensorset.toCelsius(globalclass.tempmax);
                globalclass.tempmin = sensorset.toCelsius(globalclass.tempmin);
            }
        }

        /// <summary>
        /// The #SC settings, in the order #SG returns them: name, sample period, readings per
        /// transmission, max and min temperature (°C), max and min humidity, the four alarm
        /// switches, the unit and the hold switch.
        /// </summary>
        private string paramstring()
        {
            CultureInfo ic = CultureInfo.InvariantCulture;
            return string.Join(",", new string[] {
                globalclass.sensorname, globalclass.sampleperiod.ToString(), globalclass.nosamples.ToString(),
                globalclass.tempmax.ToString("0.0", ic), globalclass.tempmin.ToString("0.0", ic),
                globalclass.humidmax.ToString("0.0", ic), globalclass.humidmin.ToString("0.0", ic),
                globalclass.tempmaxalarm.ToString(), globalclass.tempminalarm.ToString(),
                globalclass.humidmaxalarm.ToString(), globalclass.humidminalarm.ToString(),
                globalclass.tempunit.ToString(),
                (globalclass.tempalarmhold == 1 || globalclass.humidalarmhold == 1) ? "1" : "0" });
        }

        private void save(string retry)
        {
            statuslabel.Text = "";
            globalclass.tempback = "";
            globalclass.humidback = "";
            m_parent.showmodal();
            bool talking = retry == "1" || m_sport.testConnection();
            bool saved = talking && m_sport.runFinalSave(retry, retry == "1" ? "" : paramstring());
            m_parent.hidemodal();
            if (saved)
            {
                m_parent.showfinal();
            }
            else
            {
                statuslabel.Text = talking ? "The settings could not be saved. Press Retry to try again." : "The sensor is not answering. Check the USB cable and press Save again.";
                retrybutton.Visible = talking;
            }
        }

        private void nextbutton_Click(object sender, EventArgs e)
        {
            save("0");
        }

        private void retrybutton_Click(object sender, EventArgs e)
        {
            save("1");
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            m_parent.cancelit();
        }
    }
}
