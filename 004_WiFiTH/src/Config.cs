using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Text;

namespace WiFi_TH
{
    /// <summary>
    /// Settings read from the config table of the data file by databits.populateConfig.
    /// </summary>
    static class Config
    {
        public static string softwarename = "";
        public static string sensorname = "";
        /// <summary>
        /// Section numbers whose pages are skipped: 10 = temperature alarms, 11 = humidity alarms.
        /// </summary>
        public static string hiddensections = "";

        public static Icon getIcon()
        {
            return new Icon(typeof(Config).Assembly.GetManifestResourceStream("app.ico"));
        }

        public static bool hideSection(int n)
        {
            return Array.IndexOf(hiddensections.Split(','), n.ToString()) >= 0;
        }

        /// <summary>
        /// Header line of a backup data file: the sensor's stored settings and the packet status.
        /// </summary>
        public static string getSensorConfig(int sensorid, uint status)
        {
            DataTable dt = new DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter("SELECT sensorid,macaddress,sensorname,sensortype,tempunit,sampleperiod,nosamples,tempmaxalarm,tempmax,tempminalarm,tempmin,humidmaxalarm,humidmax,humidminalarm,humidmin from sensors where sensorid = ?", globalclass.dbconn);
            da.SelectCommand.Parameters.AddWithValue("@sensorid", sensorid);
            da.Fill(dt);
            da.Dispose();
            StringBuilder sb = new StringBuilder();
            if (dt.Rows.Count > 0)
            {
                foreach (DataColumn c in dt.Columns)
                {
                    sb.Append(c.ColumnName + "=" + dt.Rows[0][c] + ",");
                }
            }
            sb.Append("status=" + status.ToString("X8") + Environment.NewLine);
            return sb.ToString();
        }
    }
}
