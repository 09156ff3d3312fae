using System;

namespace WiFi_TH
{
    /// <summary>
    /// Set-up step 4 for the thermocouple type: as sensorset, plus the probe type, the alarm
    /// delay and audit. There is no humidity step after it.
    /// </summary>
    public partial class sensorset_tc : sensorset
    {
        public sensorset_tc(outerwin frm1) : base(frm1)
        {
            InitializeComponent();
        }

        protected override void loadSettings()
        {
            base.loadSettings();
            probebox.Value = Math.Max(probebox.Minimum, Math.Min(probebox.Maximum, globalclass.probetype));
            delaybox.Value = Math.Max(delaybox.Minimum, Math.Min(delaybox.Maximum, globalclass.alarmdelay));
            auditbox.Checked = globalclass.audit == 1;
        }

        protected override bool saveSettings()
        {
            if (!base.saveSettings())
            {
                return false;
            }
            globalclass.probetype = (int)probebox.Value;
            globalclass.alarmdelay = (int)delaybox.Value;
            globalclass.audit = (byte)(auditbox.Checked ? 1 : 0);
            return true;
        }

        protected override void showNext()
        {
            m_parent.showsuccess();
        }
    }
}
