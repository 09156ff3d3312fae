namespace WiFi_TH
{
    /// <summary>
    /// Settings change over WiFi, step 2 for the thermocouple type: the temperature alarms, the
    /// probe type, the alarm delay and audit.
    /// </summary>
    public partial class wifisensorset_tc : sensorset_tc
    {
        public wifisensorset_tc(outerwin frm1) : base(frm1)
        {
            titlelabel.Text = "Temperature alarms and probe";
            loggingpanel.Visible = false;
        }

        protected override void showNext()
        {
            m_parent.showwifisuccess();
        }

        protected override void cancel()
        {
            m_parent.cancelit1();
        }
    }
}
