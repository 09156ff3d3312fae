/*
 * Fills globalclass from the chosen sensor's database row as soon as the page is built, so every
 * later page of the WiFi settings change starts from the stored values. It reuses the sensorset
 * page with the alarm panel hidden. Next goes to the temperature-alarm page, and cancel leaves
 * through cancelit1.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace WiFi_TH
{
    /// <summary>
    /// Settings change over WiFi, step 1: the name, sample period, readings per transmission and
    /// unit of the sensor chosen in the list (globalclass.macaddress), loaded from its row.
    /// </summary>
    public partial class wifisettings : sensorset
    {
        public wifisettings(outerwin frm1) : base(frm1)
        {
            titlelabel.Text = "Change the sensor's settings";
            alarmpanel.Visible = false;
            DataTable dt = new DataTable();
            // Only the first row that matches the MAC address is read.
            OleDbDataAdapter da = new OleDbDataAdapter("SELECT sensorname,tempunit,sampleperiod,nosamples,tempmaxalarm,tempmax,tempminalarm,tempmin,humidmaxalarm,humidmax,humidminalarm,humidmin,tempalarmhold,humidalarmhold,sensortype,probetype,alarmdelay,audit from sensors where macaddress = ?", globalclass.dbconn);
            da.SelectCommand.Parameters.AddWithValue("@macaddress", globalclass.macaddress);
            da.Fill(dt);
            da.Dispose();
            DataRow dr = dt.Rows[0];
            // Columns are read by their position in the SELECT list, so that list and the indexes
            // below must change together; a null field counts as 0.
            Func<int, double> number = i => dr[i] == DBNull.Value ? 0 : Convert.ToDouble(dr[i]);
            globalclass.sensorname = dr[0].ToString();
            // The unit is read before the limits because the conversions below test it.
            globalclass.tempunit = (int)number(1);
            globalclass.sampleperiod = (int)number(2);
            globalclass.nosamples = (int)number(3);
            globalclass.tempmaxalarm = (int)number(4);
            globalclass.tempminalarm = (int)number(6);
            // The row holds °C; the pages show the sensor's unit.
            globalclass.tempmax = globalclass.tempunit == 1 ? number(5) : globalclass.CelsiusToFahrenheit(number(5));
            globalclass.tempmin = globalclass.tempunit == 1 ? number(7) : globalclass.CelsiusToFahrenheit(number(7));
            globalclass.humidmaxalarm = (int)number(8);
            globalclass.humidmax = (float)number(9);
            globalclass.humidminalarm = (int)number(10);
            globalclass.humidmin = (float)number(11);
            globalclass.tempalarmhold = (int)number(12);
            globalclass.humidalarmhold = (int)number(13);
            // The type is stored upper-case; the temperature page later passes it to
            // sensorset2.hasHumidity to choose its next step.
            globalclass.sensortype = dr[14].ToString().ToUpper();
            globalclass.probetype = (int)number(15);
            globalclass.alarmdelay = (int)number(16);
            globalclass.audit = (byte)number(17);
        }

        protected override void showNext()
        {
            m_parent.showwifisensorset();
        }

        protected override void cancel()
        {
            m_parent.cancelit1();
        }
    }
}
