/*
 * Edits one sensor's logging and temperature alarm settings, which are held in globalclass.
 * loadSettings copies them into the controls when the form loads. The Next button runs
 * saveSettings, which checks the input and writes back only if all of it is valid, and then
 * showNext picks the following page. loadSettings, saveSettings, showNext and cancel are virtual,
 * so a derived page can replace any step and keep the button wiring. Switching between °C and °F
 * rewrites the alarm levels shown.
 */
using System;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 4: name, sample period, readings per transmission, unit and the temperature
    /// alarms, shown from and kept in globalclass. Temperatures are in the chosen unit until
    /// the save converts them to °C.
    /// </summary>
    public partial class sensorset : Form
    {
        protected outerwin m_parent;
        /// <summary>
        /// True while loadSettings sets the controls, so the unit handler does not convert the
        /// values being loaded.
        /// </summary>
        private bool loading;

        public sensorset(outerwin frm1)
        {
            InitializeComponent();
            m_parent = frm1;
        }

        /// <summary>
        /// Rounds to one decimal place: 77 gives 25 and 100 gives 37.8.
        /// </summary>
        public static double toCelsius(double f)
        {
            return Math.Round((f - 32) / 1.8, 1);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The controls are filled before base.OnLoad raises Load, so any Load handler sees the
            // loaded values.
            loadSettings();
            base.OnLoad(e);
        }

        protected virtual void loadSettings()
        {
            loading = true;
            namebox.Text = globalclass.sensorname;
            // Stored values are clamped into each box's range first, because setting Value outside
            // Minimum and Maximum throws. A period of 5 shows as 10, and 200 readings show as 100.
            periodbox.Value = Math.Max(periodbox.Minimum, Math.Min(periodbox.Maximum, globalclass.sampleperiod));
            nosamplesbox.Value = Math.Max(nosamplesbox.Minimum, Math.Min(nosamplesbox.Maximum, globalclass.nosamples));
            // Any tempunit other than 1 shows as °F.
            celsiusbutton.Checked = globalclass.tempunit == 1;
            fahrenheitbutton.Checked = globalclass.tempunit != 1;
            tempmaxalarmbox.Checked = globalclass.tempmaxalarm == 1;
            tempmaxbox.Text = globalclass.tempmax.ToString();
            tempminalarmbox.Checked = globalclass.tempminalarm == 1;
            tempminbox.Text = globalclass.tempmin.ToString();
            tempholdbox.Checked = globalclass.tempalarmhold == 1;
            loading = false;
        }

        protected virtual bool saveSettings()
        {
            string name = namebox.Text.Trim();
            double tempmax, tempmin;
            // Every check runs before any globalclass field is written, so rejected input leaves
            // the stored settings as they were.
            if (name == "" || !globalclass.checkValidCharacters(name))
            {
                statuslabel.Text = "Please enter a name of letters, digits, spaces and - + # _ ( ) @ & only.";
                return false;
            }
            // Both levels must parse even when their alarm boxes are unchecked.
            if (!double.TryParse(tempmaxbox.Text, out tempmax) || !double.TryParse(tempminbox.Text, out tempmin))
            {
                statuslabel.Text = "Please enter the temperature alarm levels as numbers.";
                return false;
            }
            globalclass.sensorname = name;
            globalclass.sampleperiod = (int)periodbox.Value;
            globalclass.nosamples = (int)nosamplesbox.Value;
            globalclass.tempunit = celsiusbutton.Checked ? 1 : 0;
            globalclass.tempmaxalarm = tempmaxalarmbox.Checked ? 1 : 0;
            globalclass.tempmax = tempmax;
            globalclass.tempminalarm = tempminalarmbox.Checked ? 1 : 0;
            globalclass.tempmin = tempmin;
            globalclass.tempalarmhold = tempholdbox.Checked ? 1 : 0;
            return true;
        }

        protected virtual void showNext()
        {
            // Types with humidity go on to the humidity page, and all others end at the success
            // page.
            if (sensorset2.hasHumidity(globalclass.sensortype))
            {
                m_parent.showsensorset2();
            }
            else
            {
                m_parent.showsuccess();
            }
        }

        protected virtual void cancel()
        {
            m_parent.cancelit();
        }

        /// <summary>
        /// The alarm levels shown follow a change of unit.
        /// </summary>
        private void unit_CheckedChanged(object sender, EventArgs e)
        {
            double value;
            if (loading)
            {
                return;
            }
            // Only celsiusbutton is wired, which is enough because checking either button changes
            // its state. With °C checked, 77 becomes 25. A box that does not parse is left as
            // typed.
            foreach (TextBox box in new TextBox[] { tempmaxbox, tempminbox })
            {
                if (double.TryParse(box.Text, out value))
                {
                    box.Text = (celsiusbutton.Checked ? toCelsius(value) : globalclass.CelsiusToFahrenheit(value)).ToString();
                }
            }
        }

        private void nextbutton_Click(object sender, EventArgs e)
        {
            // Clears an earlier error first, and saveSettings writes a new one if it fails.
            statuslabel.Text = "";
            if (saveSettings())
            {
                showNext();
            }
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            cancel();
        }
    }
}
