/*
 * Reuses the sensorset page with its logging panel hidden, so only the alarm controls show. The
 * next step depends on whether the sensor type measures humidity.
 */
namespace WiFi_TH
{
    /// <summary>
    /// Settings change over WiFi, step 2: the temperature alarms.
    /// </summary>
    public partial class wifisensorset : sensorset
    {
        public wifisensorset(outerwin frm1) : base(frm1)
        {
            titlelabel.Text = "Temperature alarms";
            loggingpanel.Visible = false;
        }

        protected override void showNext()
        {
            // Types without humidity skip the humidity page and go straight to saving.
            if (sensorset2.hasHumidity(globalclass.sensortype))
            {
                m_parent.showwifisensorset2();
            }
            else
            {
                m_parent.showwifisuccess();
            }
        }

        protected override void cancel()
        {
            m_parent.cancelit1();
        }
    }
}
