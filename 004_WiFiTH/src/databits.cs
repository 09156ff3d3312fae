/*
 * Opens the shared connection globalclass.dbconn on wifith.db beside the exe. A file that did not
 * exist is filled by running wifith.sql. getdata must succeed first, because populateConfig and
 * saveconfig use that open connection as they find it. populateConfig copies config rows into
 * Config and globalclass.sensorview, and saveconfig writes sensorview back.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// The data file beside the exe. When it is missing it is made from the statements in
    /// wifith.sql, shipped beside it.
    /// </summary>
    class databits
    {
        private string datafile = Path.Combine(Application.StartupPath, "wifith.db");

        public bool getdata()
        {
            // This is checked before Open, so the later steps know whether the file existed when
            // this call began.
            bool isnew = !File.Exists(datafile);
            try
            {
                globalclass.dbconn.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + datafile;
                globalclass.dbconn.Open();
                if (isnew)
                {
                    // Each piece between semicolons runs as one statement, so the script may use
                    // ';' only as a separator. "A;B;" gives "A", "B" and "", and the blank last
                    // piece is skipped.
                    foreach (string sql in File.ReadAllText(Path.Combine(Application.StartupPath, "wifith.sql")).Split(';'))
                    {
                        if (sql.Trim() != "")
                        {
                            OleDbCommand cmd = new OleDbCommand(sql, globalclass.dbconn);
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                }
                return true;
            }
            catch
            {
                // On any failure the connection is closed and a file that did not exist before is
                // deleted. The next start then builds it again rather than opening a half-made
                // file. An existing file is never deleted.
                closedata();
                if (isnew)
                {
                    try
                    {
                        File.Delete(datafile);
                    }
                    catch { }
                }
                return false;
            }
        }

        public void populateConfig()
        {
            DataTable dt = new DataTable();
            // Column 0 is the name and column 1 the setting. Unknown names are ignored and missing
            // names leave the field as it was. With duplicate names the last row read wins.
            OleDbDataAdapter da = new OleDbDataAdapter("SELECT name, setting from config", globalclass.dbconn);
            da.Fill(dt);
            da.Dispose();
            foreach (DataRow dr in dt.Rows)
            {
                string setting = dr[1].ToString();
                switch (dr[0].ToString())
                {
                    case "softwarename":
                        Config.softwarename = setting;
                        break;
                    case "sensorname":
                        Config.sensorname = setting;
                        break;
                    case "hiddensections":
                        Config.hiddensections = setting;
                        break;
                    case "sensorview":
                        globalclass.sensorview = setting;
                        break;
                }
            }
        }

        public void saveconfig()
        {
            try
            {
                // OleDb matches '?' placeholders by position, so the parameter name plays no part.
                // Errors are swallowed, so a failed save leaves the stored value unchanged.
                OleDbCommand cmd = new OleDbCommand("UPDATE config set setting = ? where name = 'sensorview'", globalclass.dbconn);
                cmd.Parameters.AddWithValue("@setting", globalclass.sensorview);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch { }
        }

        public void closedata()
        {
            globalclass.dbconn.Close();
        }
    }
}
