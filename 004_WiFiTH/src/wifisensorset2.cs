namespace WiFi_TH
{
    /// <summary>
    /// Settings change over WiFi, step 3 for the types that measure humidity: the humidity alarms.
    /// </summary>
    public partial class wifisensorset2 : sensorset2
    {
        public wifisensorset2(outerwin frm1) : base(frm1)
        {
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
