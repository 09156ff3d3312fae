/*
 * Writes the settings from the earlier WiFi pages to the database when Finish is pressed, without
 * contacting the sensor. The sensor's id is looked up by MAC address. The rows in sensorsup and
 * oldsensors are each replaced by a delete followed by an insert, and the sensors row is flagged
 * last. The WiFi pages then close through closewifi.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Settings change over WiFi, last step: keeps the new settings in sensorsup and the sensor's
    /// present name and unit in oldsensors, and marks the sensor updated = 1. The listener sends
    /// them with its next reply to the sensor and applies them at its next logging run.
    /// </summary>
    public partial class wifisuccess : Form
    {
        private outerwin m_parent;

        public wifisuccess(outerwin frm1)
        {
            InitializeComponent();
            m_parent = frm1;
            summarylabel.Text = "Name: " + globalclass.sensorname + "\nSample period: " + globalclass.sampleperiod + " seconds\nReadings per transmission: " + globalclass.nosamples
                + "\n\nPress Finish to save. The sensor takes the new settings when it next reports and starts a new log with them.";
        }

        /// <summary>
        /// OleDb parameters are matched by position, so the values must come in the order of the
        /// question marks in sql; the name given to each is not used.
        /// </summary>
        private void execute(string sql, params object[] values)
        {
            OleDbCommand cmd = new OleDbCommand(sql, globalclass.dbconn);
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value);
            }
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        private void finishbutton_Click(object sender, EventArgs e)
        {
            OleDbCommand cmd = new OleDbCommand("SELECT sensorid from sensors where macaddress = ?", globalclass.dbconn);
            cmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress);
            // ExecuteScalar gives null when no row matches, and Convert.ToInt32 turns that into 0.
            int sensorid = Convert.ToInt32(cmd.ExecuteScalar());
            cmd.Dispose();
            // The pages hold the limits in the sensor's unit, but sensorsup takes them in °C, so
            // limits in any other unit are converted back here.
            bool celsius = globalclass.tempunit == 1;
            // Deleting first means a second change made before the sensor reports replaces the
            // earlier one instead of adding to it.
            execute("DELETE from sensorsup where sensorid = ?", sensorid);
            execute("INSERT INTO sensorsup(sensorid,macaddress,sensorname,tempunit,sampleperiod,nosamples,tempmaxalarm,tempmax,tempminalarm,tempmin,humidmaxalarm,humidmax,humidminalarm,humidmin,tempalarmhold,humidalarmhold,probetype,alarmdelay,audit) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                sensorid, globalclass.macaddress, globalclass.sensorname, globalclass.tempunit, globalclass.sampleperiod, globalclass.nosamples,
                globalclass.tempmaxalarm, celsius ? globalclass.tempmax : sensorset.toCelsius(globalclass.tempmax),
                globalclass.tempminalarm, celsius ? globalclass.tempmin : sensorset.toCelsius(globalclass.tempmin),
                globalclass.humidmaxalarm, globalclass.humidmax, globalclass.humidminalarm, globalclass.humidmin,
                globalclass.tempalarmhold, globalclass.humidalarmhold, globalclass.probetype, globalclass.alarmdelay, (int)globalclass.audit);
            execute("DELETE from oldsensors where sensorid = ?", sensorid);
            // The name and unit are copied from sensors before it is flagged, so oldsensors keeps
            // the values that applied before this change.
            execute("INSERT INTO oldsensors(sensorid,sensorname,tempunit) SELECT sensorid,sensorname,tempunit from sensors where sensorid = ?", sensorid);
            execute("UPDATE sensors set updated = 1 where sensorid = ?", sensorid);
            m_parent.closewifi();
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            m_parent.cancelit1();
        }
    }
}
