/*
 * Shows every row of the sensors table in a list view, with each item's Tag holding the row's
 * sensor id and its Name holding the MAC address. The list is rebuilt when the page is built and
 * on each tick of the timer, whose 5000 ms interval is set in the designer part. The three action
 * buttons use chosen() to get the selected row, then either hand it to the parent window
 * (settings, export) or write a reset flag to the database directly. The timer runs from
 * construction until the settings or close button turns it off.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// The registered sensors and their last state, refreshed while the page is open. For the
    /// chosen sensor: change its settings over WiFi, export its data or clear its alarm.
    /// </summary>
    public partial class sensorlist : Form
    {
        private outerwin m_parent;

        public sensorlist(outerwin frm1)
        {
            InitializeComponent();
            m_parent = frm1;
            // Every column is 78 pixels wide except the date column at 130. The order here must
            // match the nine strings each row builds in refreshList.
            foreach (string column in new string[] { "Name", "Type", "Temperature", "Humidity", "Battery", "Signal", "Alarm", "State", "Last reading" })
            {
                sensorview.Columns.Add(column, column == "Last reading" ? 130 : 78);
            }
            refreshList();
            refreshtimer.Enabled = true;
        }

        private void refreshList()
        {
            DataTable dt = new DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter("SELECT sensorid,macaddress,sensorname,sensortype,tempunit,temperature,humidity,battery,rssi,alarmon,noprobe,errorcode,maxreaddate from sensors order by sensorid", globalclass.dbconn);
            da.Fill(dt);
            da.Dispose();
            // The selected sensor id is taken before the items are cleared, so the same sensor is
            // selected again after the rebuild and the user's choice survives each timer tick.
            object selected = sensorview.SelectedItems.Count > 0 ? sensorview.SelectedItems[0].Tag : null;
            sensorview.BeginUpdate();
            sensorview.Items.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                bool celsius = dr["tempunit"].ToString() == "1";
                string temperature = "";
                if (dr["temperature"] != DBNull.Value)
                {
                    double t = Convert.ToDouble(dr["temperature"]);
                    // Readings are treated as °C. With unit 1 they are rounded to two places and
                    // marked °C; otherwise they go through CelsiusToFahrenheit and are marked °F.
                    temperature = (celsius ? Math.Round(t, 2) : globalclass.CelsiusToFahrenheit(t)) + (celsius ? "°C" : "°F");
                }
                // Humidity is shown only for sensor types that sensorset2.hasHumidity accepts,
                // even if the row holds a value.
                string humidity = dr["humidity"] != DBNull.Value && sensorset2.hasHumidity(dr["sensortype"].ToString()) ? dr["humidity"] + "%" : "";
                // A null or 0 error code reads OK and any other reads like "Error 3". A set
                // no-probe flag overrides both.
                string state = dr["errorcode"] != DBNull.Value && Convert.ToInt32(dr["errorcode"]) != 0 ? "Error " + dr["errorcode"] : "OK";
                if (dr["noprobe"] != DBNull.Value && Convert.ToBoolean(dr["noprobe"]))
                {
                    state = "No probe";
                }
                // The signal column is rssi divided by 10 with integer division, so 47 shows as 4.
                ListViewItem item = new ListViewItem(new string[] {
                    dr["sensorname"].ToString(), dr["sensortype"].ToString(), temperature, humidity,
                    dr["battery"] == DBNull.Value ? "" : dr["battery"] + "%", dr["rssi"] == DBNull.Value ? "" : (Convert.ToInt32(dr["rssi"]) / 10).ToString(),
                    dr["alarmon"] != DBNull.Value && Convert.ToBoolean(dr["alarmon"]) ? "Alarm" : "",
                    state, dr["maxreaddate"].ToString() });
                item.Tag = dr["sensorid"];
                item.Name = dr["macaddress"].ToString();
                sensorview.Items.Add(item);
                // Equals compares the boxed ids by value. A sensor that has gone from the table
                // leaves nothing selected.
                item.Selected = selected != null && selected.Equals(dr["sensorid"]);
            }
            sensorview.EndUpdate();
        }

        /// <summary>
        /// Returns the selected item, or null after asking the user to choose. A successful call
        /// also clears any earlier message.
        /// </summary>
        private ListViewItem chosen()
        {
            if (sensorview.SelectedItems.Count == 0)
            {
                statuslabel.Text = "Please choose a sensor.";
                return null;
            }
            statuslabel.Text = "";
            return sensorview.SelectedItems[0];
        }

        private void refreshtimer_Tick(object sender, EventArgs e)
        {
            refreshList();
        }

        private void changebutton_Click(object sender, EventArgs e)
        {
            ListViewItem item = chosen();
            if (item != null)
            {
                // Refreshes stop here, and in this class only the constructor turns them on.
                refreshtimer.Enabled = false;
                // The MAC address kept in item.Name reaches the WiFi settings page through
                // globalclass.
                globalclass.macaddress = item.Name;
                m_parent.showwifisettings();
            }
        }

        private void exportbutton_Click(object sender, EventArgs e)
        {
            ListViewItem item = chosen();
            if (item != null)
            {
                // The id is passed here as a long, while resetbutton_Click converts it to an int.
                m_parent.showdaterange(Convert.ToInt64(item.Tag));
            }
        }

        private void resetbutton_Click(object sender, EventArgs e)
        {
            ListViewItem item = chosen();
            if (item != null)
            {
                // OleDb binds ? placeholders by position, so the parameter name @sensorid plays no
                // part in the binding.
                OleDbCommand cmd = new OleDbCommand("UPDATE sensors set resetalarm = 1 where sensorid = ?", globalclass.dbconn);
                cmd.Parameters.AddWithValue("@sensorid", Convert.ToInt32(item.Tag));
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                statuslabel.Text = "The alarm of " + item.Text + " is cleared when the sensor next reports.";
            }
        }

        private void closebutton_Click(object sender, EventArgs e)
        {
            // Stops the timer before the parent closes the page, so no later tick queries the
            // database.
            refreshtimer.Enabled = false;
            m_parent.closeit();
        }
    }
}
