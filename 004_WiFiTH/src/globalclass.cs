/*
 * Holds the program's settings and per-sensor handles as static state shared by the whole process,
 * and manages each sensor's .wdf data file kept beside the executable. createCSV reads a sensor's
 * settings from the database through dbconn and its readings from the .wdf file. It writes a raw
 * .wdf copy and a comma-separated .txt export into a folder under the user's Documents folder.
 * When asked, it then clears the live file by calling deleteData, archiveIt and createData in that
 * order. createData rebuilds a live file from the blsensor.wdf template; rebuildFile uses the same
 * delete-then-create step and then appends back the readings below a given sample number. The
 * remaining helpers convert Celsius to Fahrenheit, check names for allowed characters and look for
 * a .NET 3.5 registry key.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Data.OleDb;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using System.Management;

namespace WiFi_TH
{
    class globalclass
    {
        /// <summary>
        /// Single-bit masks where BITn equals 1 shifted left by n; for example BIT4 is 0x10 (16)
        /// and BIT20 is 0x100000 (1048576). Being uint, they can be combined with | and tested with
        /// &amp; against unsigned values without sign-extension surprises.
        /// </summary>
        public const uint BIT0 = 0x00000001;
        public const uint BIT1 = 0x00000002;
        public const uint BIT2 = 0x00000004;
        public const uint BIT3 = 0x00000008;
        public const uint BIT4 = 0x00000010;
        public const uint BIT5 = 0x00000020;
        public const uint BIT6 = 0x00000040;
        public const uint BIT7 = 0x00000080;
        public const uint BIT8 = 0x00000100;
        public const uint BIT9 = 0x00000200;
        public const uint BIT10 = 0x00000400;
        public const uint BIT11 = 0x00000800;
        public const uint BIT12 = 0x00001000;
        public const uint BIT13 = 0x00002000;
        public const uint BIT14 = 0x00004000;
        public const uint BIT15 = 0x00008000;
        public const uint BIT16 = 0x00010000;
        public const uint BIT17 = 0x00020000;
        public const uint BIT18 = 0x00040000;
        public const uint BIT19 = 0x00080000;
        public const uint BIT20 = 0x00100000;

        /*
		*********************
		Global Variables
		*********************
		*/
        
		private static int m_bwidth;
        /// <summary>
        /// Backing fields for the public static properties below. Being static, each holds one
        /// value for the whole process, seen by every form and thread that reads it, and nothing
        /// here locks around them.
        /// </summary>
        private static int m_tbar;
        private static string m_checknum;
        private static bool m_comingback;
        private static int m_delsensorid;
        private static bool m_indates;
        private static bool m_newsession;
        /// <summary>
        /// Starts as an empty list, so openforms can be read and added to before anything assigns
        /// it; the setter can still replace it with another list or with null.
        /// </summary>
        private static List<string> m_openforms = new List<String>();
        private static string m_temppath;
        private static string m_password;
        private static string m_extranet;
        private static string m_sensortype;
        private static string m_commport;
        private static string m_ssid;
        private static string m_channel;
        private static string m_security;
        private static string m_hostip;
        private static string m_sensorip;
        private static string m_subnet;
        private static string m_CSVfilename;
        private static string m_sensorname;
        private static int m_sampleperiod;
        private static int m_nosamples;
        private static int m_probetype;
        private static int m_noprobes;
        private static double m_tempmax;
        private static double m_tempmin;
        private static float m_humidmax;
        private static float m_humidmin;
        private static int m_tempmaxalarm;
        private static int m_tempminalarm;
        private static int m_humidmaxalarm;
        private static int m_humidminalarm;
        private static int m_humidalarmhold;
        private static int m_tempalarmhold;
        private static int m_tempunit;
        private static string m_datapath;
        private static int m_selnet;
        private static string m_tempback;
        private static string m_humidback;
        private static string m_macaddress;
        private static string m_testmacaddress;
        private static string m_sensorlistvals;
        private static string m_sensorview;
        /// <summary>
        /// A public field with no property and no initial value, so it is null until some code
        /// assigns an array.
        /// </summary>
        public static string[] networksfound;
        private static string m_sensormac;
        private static string m_sensorfv;
        private static string m_minsensorfv;
        private static bool m_restartlisten;
        private static string m_datacopypath;
        private static int m_alarmdelay;
        private static byte m_audit;
        /// <summary>
        /// Every property from here down to audit only reads or writes its backing field. None
        /// validates, converts or raises a change notice, so any range rule for these values has to
        /// be kept by the code that sets them.
        /// </summary>
        public static int bwidth
        {
            get
            {
                return m_bwidth;
            }
            set
            {
                m_bwidth = value;
            }
        }
        public static int tbar
        {
            get
            {
                return m_tbar;
            }
            set
            {
                m_tbar = value;
            }
        }
        public static string checknum
        {
            get
            {
                return m_checknum;
            }
            set
            {
                m_checknum = value;
            }
        }
        public static bool comingBack
        {
            get
            {
                return m_comingback;
            }
            set
            {
                m_comingback = value;
            }
        }
        public static int delsensorid
        {
            get
            {
                return m_delsensorid;
            }
            set
            {
                m_delsensorid = value;
            }
        }
        public static bool inDates
        {
            get
            {
                return m_indates;
            }
            set
            {
                m_indates = value;
            }
        }
        public static bool newsession
        {
            get
            {
                return m_newsession;
            }
            set
            {
                m_newsession = value;
            }
        }
        /// <summary>
        /// Returns the shared list itself, so callers that add or remove names change the
        /// process-wide state directly.
        /// </summary>
        public static List<string> openforms
        {
            get
            {
                return m_openforms;
            }
            set
            {
                m_openforms = value;
            }
        }
        public static string temppath
        {
            get
            {
                return m_temppath;
            }
            set
            {
                m_temppath = value;
            }
        }
        public static string password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }
        public static string extranet
        {
            get
            {
                return m_extranet;
            }
            set
            {
                m_extranet = value;
            }
        }
        public static string sensortype
        {
            get
            {
                return m_sensortype;
            }
            set
            {
                m_sensortype = value;
            }
        }
        public static string commport
        {
            get
            {
                return m_commport;
            }
            set
            {
                m_commport = value;
            }
        }
        public static string ssid
        {
            get
            {
                return m_ssid;
            }
            set
            {
                m_ssid = value;
            }
        }
        public static string channel
        {
            get
            {
                return m_channel;
            }
            set
            {
                m_channel = value;
            }
        }
        public static string security
        {
            get
            {
                return m_security;
            }
            set
            {
                m_security = value;
            }
        }
        public static string hostip
        {
            get
            {
                return m_hostip;
            }
            set
            {
                m_hostip = value;
            }
        }
        public static string sensorip
        {
            get
            {
                return m_sensorip;
            }
            set
            {
                m_sensorip = value;
            }
        }
        public static string subnet
        {
            get
            {
                return m_subnet;
            }
            set
            {
                m_subnet = value;
            }
        }
        public static string CSVfilename
        {
            get
            {
                return m_CSVfilename;
            }
            set
            {
                m_CSVfilename = value;
            }
        }
        public static string sensorname
        {
            get
            {
                return m_sensorname;
            }
            set
            {
                m_sensorname = value;
            }
        }
        public static int sampleperiod
        {
            get
            {
                return m_sampleperiod;
            }
            set
            {
                m_sampleperiod = value;
            }
        }
        public static int nosamples
        {
            get
            {
                return m_nosamples;
            }
            set
            {
                m_nosamples = value;
            }
        }
        public static int probetype
        {
            get
            {
                return m_probetype;
            }
            set
            {
                m_probetype = value;
            }
        }
        public static int noprobes
        {
            get
            {
                return m_noprobes;
            }
            set
            {
                m_noprobes = value;
            }
        }
        public static double tempmax
        {
            get
            {
                return m_tempmax;
            }
            set
            {
                m_tempmax = value;
            }
        }
        public static double tempmin
        {
            get
            {
                return m_tempmin;
            }
            set
            {
                m_tempmin = value;
            }
        }
        public static float humidmax
        {
            get
            {
                return m_humidmax;
            }
            set
            {
                m_humidmax = value;
            }
        }
        public static float humidmin
        {
            get
            {
                return m_humidmin;
            }
            set
            {
                m_humidmin = value;
            }
        }
        public static int tempmaxalarm
        {
            get
            {
                return m_tempmaxalarm;
            }
            set
            {
                m_tempmaxalarm = value;
            }
        }
        public static int tempminalarm
        {
            get
            {
                return m_tempminalarm;
            }
            set
            {
                m_tempminalarm = value;
            }
        }
        public static int humidmaxalarm
        {
            get
            {
                return m_humidmaxalarm;
            }
            set
            {
                m_humidmaxalarm = value;
            }
        }
        public static int humidminalarm
        {
            get
            {
                return m_humidminalarm;
            }
            set
            {
                m_humidminalarm = value;
            }
        }
        public static int humidalarmhold
        {
            get
            {
                return m_humidalarmhold;
            }
            set
            {
                m_humidalarmhold = value;
            }
        }
        public static int tempalarmhold
        {
            get
            {
                return m_tempalarmhold;
            }
            set
            {
                m_tempalarmhold = value;
            }
        }
        public static int tempunit
        {
            get
            {
                return m_tempunit;
            }
            set
            {
                m_tempunit = value;
            }
        }
        public static string datapath
        {
            get
            {
                return m_datapath;
            }
            set
            {
                m_datapath = value;
            }
        }
        public static int selnet
        {
            get
            {
                return m_selnet;
            }
            set
            {
                m_selnet = value;
            }
        }
        public static string tempback
        {
            get
            {
                return m_tempback;
            }
            set
            {
                m_tempback = value;
            }
        }
        public static string humidback
        {
            get
            {
                return m_humidback;
            }
            set
            {
                m_humidback = value;
            }
        }
        public static string macaddress
        {
            get
            {
                return m_macaddress;
            }
            set
            {
                m_macaddress = value;
            }
        }
        public static string testmacaddress
        {
            get
            {
                return m_testmacaddress;
            }
            set
            {
                m_testmacaddress = value;
            }
        }
        public static string sensorlistvals
        {
            get
            {
                return m_sensorlistvals;
            }
            set
            {
                m_sensorlistvals = value;
            }
        }
        public static string sensorview
        {
            get
            {
                return m_sensorview;
            }
            set
            {
                m_sensorview = value;
            }
        }
        public static string sensormac
        {
            get
            {
                return m_sensormac;
            }
            set
            {
                m_sensormac = value;
            }
        }
        public static string sensorfv
        {
            get
            {
                return m_sensorfv;
            }
            set
            {
                m_sensorfv = value;
            }
        }
        public static string minsensorfv
        {
            get
            {
                return m_minsensorfv;
            }
            set
            {
                m_minsensorfv = value;
            }
        }
        public static bool restartlisten
        {
            get
            {
                return m_restartlisten;
            }
            set
            {
                m_restartlisten = value;
            }
        }
        public static string datacopypath
        {
            get
            {
                return m_datacopypath;
            }
            set
            {
                m_datacopypath = value;
            }
        }
        public static int alarmdelay
        {
            get
            {
                return m_alarmdelay;
            }
            set
            {
                m_alarmdelay = value;
            }
        }
        public static byte audit
        {
            get
            {
                return m_audit;
            }
            set
            {
                m_audit = value;
            }
        }

        /// <summary>
        /// Shared connection used by createCSV's queries. OleDbDataAdapter.Fill opens a closed
        /// connection and closes it again afterwards, so it needs a valid ConnectionString but does
        /// not have to be open beforehand.
        /// </summary>
        public static OleDbConnection dbconn = new OleDbConnection();
        /// <summary>
        /// Per-sensor slots indexed directly by sensor id, so ids must lie in 0–499; senconns is
        /// filled by sensordataconnect with append writers on each sensor's data file.
        /// </summary>
        public static OleDbConnection[] dbconns = new OleDbConnection[500];
        public static TextWriter[] senconns = new TextWriter[500];

        public static bool listenclose = false;
        /// <summary>
        /// Set to true by createData after a fresh data file is copied from the template; this
        /// class never resets it.
        /// </summary>
        public static bool recreateData = false;

        /// <summary>
        /// Exports one sensor's readings into a raw .wdf copy and a comma-separated .txt, both
        /// named after the first and last reading times, then empties the live file if clearIt is
        /// set. Returns true when clearIt is false, even if nothing was exported; otherwise returns
        /// createData's result. The sensors table must hold a row for sensorid and the live .wdf
        /// must exist, or an exception leaves the method.
        /// </summary>
        public static bool createCSV(int sensorid, bool isCurrent, bool clearIt, bool archive)
        {
            // Personal is the user's Documents folder. Exports go into its subfolder named
            // Config.softwarename, which is not created here, so it must already exist.
            string appdatafolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string newPath = System.IO.Path.Combine(appdatafolder, Config.softwarename);
            DataSet ds = new DataSet();
            DateTime newdate = new DateTime();
            OleDbCommand cmd;
            OleDbDataAdapter da;
            string fv = "";

            DataSet ds3 = new DataSet();

            // Values from the oldsensors table take priority. A name or unit found here is kept,
            // and only empty ones fall back to the sensors table below; a missing row or NULL
            // column leaves the string empty.
            cmd = new OleDbCommand("SELECT sensorname, tempunit from oldsensors where sensorid = ?", dbconn);
            cmd.Parameters.AddWithValue("@sensorid", sensorid);
            da = new OleDbDataAdapter();
            da.SelectCommand = cmd;
            da.Fill(ds3);

            da.Dispose();
            cmd.Dispose();

            string tempunit2 = "";
            string sensorname2 = "";

            DataRow drr;

            if (ds3.Tables[0].Rows.Count > 0)
            {
                drr = ds3.Tables[0].Rows[0];
                if (drr[0] != DBNull.Value)
                {
                    sensorname2 = drr[0].ToString();
                }
                if (drr[1] != DBNull.Value)
                {
                    tempunit2 = drr[1].ToString();
                }
            }

            ds3.Dispose();

            ds3 = new DataSet();

            // The row is read by position for indexes 0–10 and by name for sampleperiod, so the
            // column order in this query matters. Rows[0] throws if sensors has no row for
            // sensorid.
            cmd = new OleDbCommand("SELECT sensorname,tempunit,tempmaxalarm,tempminalarm,humidmaxalarm,humidminalarm,tempmax,tempmin,humidmax,humidmin,sensortype,maxreaddate,sampleperiod from sensors where sensorid = ?", dbconn);
            cmd.Parameters.AddWithValue("@sensorid", sensorid);
            da = new OleDbDataAdapter();
            da.SelectCommand = cmd;
            da.Fill(ds3);

            DataRow dr2 = ds3.Tables[0].Rows[0];

            if (sensorname2 == "")
            {
                sensorname2 = dr2[0].ToString();
            }
            if (tempunit2 == "")
            {
                tempunit2 = dr2[1].ToString();
            }

            // The third and fourth columns (tempmaxalarm and tempminalarm) decide whether the High
            // Alarm and Low Alarm temperature columns appear, and the fifth and sixth do the same
            // for humidity. Each counts as enabled when its text is neither empty nor "0".
            string templow = dr2[2].ToString();
            string temphigh = dr2[3].ToString();
            string humlow = dr2[4].ToString();
            string humhigh = dr2[5].ToString();
            string maxtemp = dr2[6].ToString();
            string mintemp = dr2[7].ToString();
            string maxhumid = dr2[8].ToString();
            string minhumid = dr2[9].ToString();
            // Upper-cased so the sensor type comparisons below match however the stored type is
            // cased.
            string sensortype = dr2[10].ToString().ToUpper();

            da.Dispose();
            cmd.Dispose();
            ds3.Dispose();
            cmd.Dispose();

            string[] sarray = new string[500];
            int i = 0;

            string datafile = "";
            string sensorvals = "";

            TextReader oldsensors;

            // The live file is sensor<id>.wdf in the executable's folder. Its first line is a
            // header, read apart from the readings so it is not parsed as a reading.
            oldsensors = new StreamReader(Application.StartupPath + "\\sensor" + sensorid.ToString() + ".wdf");
            sensorvals = oldsensors.ReadLine();
            datafile = oldsensors.ReadToEnd();
            oldsensors.Close();
            oldsensors.Dispose();

            // ReadLine dropped the header's line break, so NewLine restores it before header and
            // readings are joined again for the raw copy.
            sensorvals = sensorvals + Environment.NewLine + datafile;            

            string datavalues = datafile;
            string[] values2 = null;

            // Splitting on '\n' leaves a '\r' at the end of each line of a CRLF file, which is why
            // every later use replaces '\r' before splitting on commas. A file ending in a newline
            // also yields an empty last element.
            sarray = datavalues.Split('\n');
            string[] datesplit;
            string[] datesplit2;
            string[] timesplit;
            string[] timesplit2;
            DateTime mindate;
            DateTime maxdate;

            // Each reading starts with a timestamp of the form year-month-day hour:minute:second,
            // split on the space and then on '-' and ':'. If the first line's timestamp field is
            // empty, no export is written and control goes straight to the clearing step; a
            // malformed first timestamp throws out of the method.
            if (sarray[0].Replace('\r', ' ').Split(',')[0] != "")
            {
                datesplit = sarray[0].Replace('\r', ' ').Split(',')[0].Split(' ')[0].Split('-');
                timesplit = sarray[0].Replace('\r', ' ').Split(',')[0].Split(' ')[1].Split(':');
                mindate = new DateTime(Convert.ToInt32(datesplit[0]), Convert.ToInt32(datesplit[1]), Convert.ToInt32(datesplit[2]), Convert.ToInt32(timesplit[0]), Convert.ToInt32(timesplit[1]), Convert.ToInt32(timesplit[2]));

                try
                {
                    // The last reading is taken from the second-to-last element because the final
                    // one is the empty string after the trailing newline. With a single element
                    // the index is -1, and that or a bad last timestamp jumps past the whole
                    // export.
                    datesplit2 = sarray[sarray.Length - 2].Replace('\r', ' ').Split(',')[0].Split(' ')[0].Split('-');
                    timesplit2 = sarray[sarray.Length - 2].Replace('\r', ' ').Split(',')[0].Split(' ')[1].Split(':');
                    maxdate = new DateTime(Convert.ToInt32(datesplit2[0]), Convert.ToInt32(datesplit2[1]), Convert.ToInt32(datesplit2[2]), Convert.ToInt32(timesplit2[0]), Convert.ToInt32(timesplit2[1]), Convert.ToInt32(timesplit2[2]));
                }
                catch
                {
                    goto end;
                }

                string currentname;

                // A current export replaces earlier current exports of the same sensor: every .txt
                // whose lower-cased name contains sensor<id>_ and current is deleted first,
                // ignoring delete failures.
                if (isCurrent)
                {
                    string[] filenames = Directory.GetFiles(newPath, "*.txt", SearchOption.TopDirectoryOnly);

                    foreach (string filename in filenames)
                    {
                        if (filename.ToLower().Contains("sensor" + sensorid.ToString() + "_") && filename.ToLower().Contains("current"))
                        {
                            try
                            {
                                File.Delete(filename);
                            }
                            catch { }
                        }
                    }

                    // Names carry both endpoints as day_month_year_hour_minute_second without zero
                    // padding. The underscore after the id keeps the searches here and in
                    // archiveIt for sensor 7 from matching files of sensor 70.
                    CSVfilename = newPath + "\\sensor" + sensorid.ToString() + "_" + mindate.Day.ToString() + "_" + mindate.Month.ToString() + "_" + mindate.Year.ToString() + "_" + mindate.Hour.ToString() + "_" + mindate.Minute.ToString() + "_" + mindate.Second.ToString() + "_" + maxdate.Day.ToString() + "_" + maxdate.Month.ToString() + "_" + maxdate.Year.ToString() + "_" + maxdate.Hour.ToString() + "_" + maxdate.Minute.ToString() + "_" + maxdate.Second.ToString() + "_current.txt";

                    currentname = newPath + "\\sensordata" + sensorid.ToString() + "_" + mindate.Day.ToString() + "_" + mindate.Month.ToString() + "_" + mindate.Year.ToString() + "_" + mindate.Hour.ToString() + "_" + mindate.Minute.ToString() + "_" + mindate.Second.ToString() + "_" + maxdate.Day.ToString() + "_" + maxdate.Month.ToString() + "_" + maxdate.Year.ToString() + "_" + maxdate.Hour.ToString() + "_" + maxdate.Minute.ToString() + "_" + maxdate.Second.ToString() + "_current.wdf";
                }
                else
                {
                    CSVfilename = newPath + "\\sensor" + sensorid.ToString() + "_" + mindate.Day.ToString() + "_" + mindate.Month.ToString() + "_" + mindate.Year.ToString() + "_" + mindate.Hour.ToString() + "_" + mindate.Minute.ToString() + "_" + mindate.Second.ToString() + "_" + maxdate.Day.ToString() + "_" + maxdate.Month.ToString() + "_" + maxdate.Year.ToString() + "_" + maxdate.Hour.ToString() + "_" + maxdate.Minute.ToString() + "_" + maxdate.Second.ToString() + ".txt";

                    currentname = newPath + "\\sensordata" + sensorid.ToString() + "_" + mindate.Day.ToString() + "_" + mindate.Month.ToString() + "_" + mindate.Year.ToString() + "_" + mindate.Hour.ToString() + "_" + mindate.Minute.ToString() + "_" + mindate.Second.ToString() + "_" + maxdate.Day.ToString() + "_" + maxdate.Month.ToString() + "_" + maxdate.Year.ToString() + "_" + maxdate.Hour.ToString() + "_" + maxdate.Minute.ToString() + "_" + maxdate.Second.ToString() + ".wdf";
                }

                // The raw copy holds header plus readings and overwrites a file of the same name.
                // Like every writer in this class it uses the system's default ANSI encoding.
                TextWriter tw = new StreamWriter(currentname, false, System.Text.Encoding.Default);

                tw.Write(sensorvals);

                tw.Close();

                tw.Dispose();

                // The .txt export is likewise overwritten if it already exists.
                TextWriter fo = new StreamWriter(CSVfilename, false, System.Text.Encoding.Default);

                // The first heading is the sensor name, placed over the running record number that
                // starts each row. Unit "1" means Celsius; any other value, including empty, is
                // labelled and converted as Fahrenheit.
                string colheadings = sensorname2 + ",Time,";

                if (tempunit2 == "1")
                {
                    colheadings += "Temperature(°C),";
                }
                else
                {
                    colheadings += "Temperature(°F),";
                }

                // Threshold values from tempmax and tempmin are repeated on every row, and only
                // when their column is shown are they prepared. For a unit other than "1" they
                // pass through CelsiusToFahrenheit, so 30 becomes 86; otherwise a comma decimal
                // becomes a dot so it cannot split the CSV field.
                if (templow != "" && templow != "0")
                {
                    colheadings += "High Alarm,";

                    if (tempunit2 != "1")
                    {
                        maxtemp = CelsiusToFahrenheit(Convert.ToDouble(maxtemp)).ToString().Replace(",", ".");
                    }
                    else
                    {
                        maxtemp = maxtemp.Replace(",", ".");
                    }
                }

                if (temphigh != "" && temphigh != "0")
                {
                    colheadings += "Low Alarm,";

                    if (tempunit2 != "1")
                    {
                        mintemp = CelsiusToFahrenheit(Convert.ToDouble(mintemp)).ToString().Replace(",", ".");
                    }
                    else
                    {
                        mintemp = mintemp.Replace(",", ".");
                    }
                }

                // The humidity column is added only for the two humidity-capable type strings, the
                // plain one and the one ending in +.
                if (sensortype == "EL-WIFI-TH" || sensortype == "EL-WIFI-TH+")
                {
                    colheadings += "Humidity(%rh),";
                }

                if (humlow != "" && humlow != "0")
                {
                    colheadings += "High Alarm rh,";
                }

                if (humhigh != "" && humhigh != "0")
                {
                    colheadings += "Low Alarm rh,";
                }

                // Dew point is added only for those same two types and only when
                // Config.softwarename equals one specific name. It is the last possible column, so
                // it has no trailing comma.
                if (sensortype == "EL-WIFI-TH" || sensortype == "EL-WIFI-TH+")
                {
                    if (Config.softwarename == "EasyLog WiFi")
                    {
                        if (tempunit2 == "1")
                        {
                            colheadings += "Dew Point(°C)";
                        }
                        else
                        {
                            colheadings += "Dew Point(°F)";
                        }
                    }
                }

                // The remaining type string gets an Event column, with a comma added first because
                // the previous heading may already have lost its own.
                if(sensortype == "EL-WIFI-TC")
                {
                    if(colheadings.Substring(colheadings.Length-1, 1) != ",")
                    {
                        colheadings += ",";
                    }

                    colheadings += "Event";
                }

                // Strips one trailing comma left by the optional columns, so the header has no
                // empty last field.
                if(colheadings.Substring(colheadings.Length-1, 1) == ",")
                {
                    colheadings = colheadings.Substring(0, colheadings.Length-1);
                }

                // Numbers exported rows from 1. It counts each line with at least five fields and
                // advances before the row is built, so a row that later throws still uses up a
                // number although it is not written.
                int realrecord = 0;

                fo.WriteLine(colheadings);

                // Empty lines and lines with fewer than five fields, such as the element after the
                // final newline, are skipped; an exception while building a row drops only that
                // row.
                for (i = 0; i < sarray.Length; i++)
                {
                    if (sarray[i] != "")
                    {
                        values2 = sarray[i].Replace('\r', ' ').Split(',');

                        if (values2.Length >= 5)
                        {
                            try
                            {
                                realrecord++;

                                // For the line at index 1 the time is not read from the line: it
                                // is the first reading's time plus sampleperiod seconds, so a
                                // first reading at 10:00:00 with sampleperiod 60 gives 10:01:00.
                                // Every other line parses its own first field.
                                if (i == 1)
                                {
                                    newdate = Convert.ToDateTime(mindate);
                                    newdate = newdate.AddSeconds(Convert.ToInt32(dr2["sampleperiod"]));

                                    // Times are written as dd/MM/yyyy HH:mm:ss, with every part
                                    // except the year padded to two digits.
                                    fv = realrecord.ToString() + "," + newdate.Day.ToString().PadLeft(2, '0') + "/" + newdate.Month.ToString().PadLeft(2, '0') + "/" + newdate.Year.ToString() + " " + newdate.Hour.ToString().PadLeft(2, '0') + ":" + newdate.Minute.ToString().PadLeft(2, '0') + ":" + newdate.Second.ToString().PadLeft(2, '0') + ",";
                                }
                                else
                                {
                                    newdate = Convert.ToDateTime(values2[0]);
                                    fv = realrecord.ToString() + "," + newdate.Day.ToString().PadLeft(2, '0') + "/" + newdate.Month.ToString().PadLeft(2, '0') + "/" + newdate.Year.ToString() + " " + newdate.Hour.ToString().PadLeft(2, '0') + ":" + newdate.Minute.ToString().PadLeft(2, '0') + ":" + newdate.Second.ToString().PadLeft(2, '0') + ",";
                                }

                                // Types containing + get two decimals and others one. Input is
                                // parsed with InvariantCulture, and output is formatted with the
                                // current culture and then has any comma turned into a dot. For
                                // example 21.34 °C is written as 21.34 or 21.3, and in Fahrenheit
                                // as 70.40 or 70.4, since the conversion already rounds to one
                                // decimal.
                                if (sensortype.Contains("+"))
                                {
                                    if (tempunit2 == "1")
                                    {
                                        fv = fv + string.Format("{0:0.00}", Convert.ToDouble(values2[1].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).Replace(",", ".") + ",";
                                    }
                                    else
                                    {
                                        fv = fv + string.Format("{0:0.00}", CelsiusToFahrenheit(Convert.ToDouble(values2[1], System.Globalization.CultureInfo.InvariantCulture))).Replace(",", ".") + ",";
                                    }
                                }
                                else
                                {
                                    if (tempunit2 == "1")
                                    {
                                        fv = fv + string.Format("{0:0.0}", Convert.ToDouble(values2[1].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).Replace(",", ".") + ",";
                                    }
                                    else
                                    {
                                        fv = fv + string.Format("{0:0.0}", CelsiusToFahrenheit(Convert.ToDouble(values2[1], System.Globalization.CultureInfo.InvariantCulture))).Replace(",", ".") + ",";
                                    }
                                }

                                if (templow != "" && templow != "0")
                                {
                                    fv = fv + maxtemp + ",";
                                }

                                if (temphigh != "" && temphigh != "0")
                                {
                                    fv = fv + mintemp + ",";
                                }

                                // The event value is the sixth field; if the line is shorter the
                                // exception is swallowed and the row simply lacks that column.
                                if (sensortype == "EL-WIFI-TC")
                                {
                                    try
                                    {            
                                        fv = fv + values2[5] + ",";
                                    }
                                    catch { }
                                }

                                // Humidity is the third field, written with one decimal for the
                                // plain type and two for the + type.
                                if (sensortype == "EL-WIFI-TH")
                                {
                                    fv = fv + string.Format("{0:0.0}", Convert.ToDouble(values2[2].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).Replace(",", ".") + ",";
                                }
                                else if (sensortype == "EL-WIFI-TH+")
                                {
                                    fv = fv + string.Format("{0:0.00}", Convert.ToDouble(values2[2].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).Replace(",", ".") + ",";
                                }

                                // Humidity thresholds are copied as stored, without unit
                                // conversion or decimal-separator changes.
                                if (humlow != "" && humlow != "0")
                                {
                                    fv = fv + maxhumid + ",";
                                }

                                if (humhigh != "" && humhigh != "0")
                                {
                                    fv = fv + minhumid + ",";
                                }

                                if ((sensortype == "EL-WIFI-TH" || sensortype == "EL-WIFI-TH+"))
                                {
                                    if (Config.softwarename == "EasyLog WiFi")
                                    {
                                        // Dew point from temperature T (second field, °C) and
                                        // relative humidity RH (third field, %): gamma = 0.66077 +
                                        // 7.5T/(237.3+T) + log10(RH) − 2, then dp = (0.66077 −
                                        // gamma)·237.3/(gamma − 8.16077). For T = 20 and RH = 50,
                                        // gamma ≈ 0.9427 and dp ≈ 9.3 °C. An RH of 0 makes log10
                                        // negative infinity, so dp is NaN rather than an
                                        // exception.
                                        double gamma = 0.66077 + 7.5 * Convert.ToDouble(values2[1], System.Globalization.CultureInfo.InvariantCulture) / (237.3 + Convert.ToDouble(values2[1], System.Globalization.CultureInfo.InvariantCulture)) + System.Math.Log10(Convert.ToDouble(values2[2], System.Globalization.CultureInfo.InvariantCulture)) - 2;
                                        double dp = (0.66077 - gamma) * 237.3 / (gamma - 8.16077);

                                        if (sensortype.Contains("+"))
                                        {
                                            if (tempunit2 == "1")
                                            {
                                                fv = fv + string.Format("{0:0.00}", dp).Replace(",", ".") + ",";
                                            }
                                            else
                                            {
                                                fv = fv + string.Format("{0:0.00}", CelsiusToFahrenheit(dp)).Replace(",", ".") + ",";
                                            }
                                        }
                                        else
                                        {
                                            if (tempunit2 == "1")
                                            {
                                                fv = fv + string.Format("{0:0.0}", dp).Replace(",", ".") + ",";
                                            }
                                            else
                                            {
                                                fv = fv + string.Format("{0:0.0}", CelsiusToFahrenheit(dp)).Replace(",", ".") + ",";
                                            }

                                        }
                                    }
                                }

                                // Drops the trailing comma after the last field written.
                                fv = fv.Substring(0, fv.Length - 1);                                

                                fo.WriteLine(fv);
                            }
                            catch
                            {

                            }

                        }
                    }
                }

                ds.Dispose();
                fo.Close();
                fo.Dispose();
            }
        
            // Reached after a normal export, when there are no readings, or when the last
            // timestamp cannot be parsed. The live file is archived only if deleteData succeeded,
            // but createData runs either way and its result is returned; archiveIt's result is not
            // checked.
            end:

            if (clearIt)
            {
                if (globalclass.deleteData(sensorid))
                {
                    if (archive)
                    {                        
                        globalclass.archiveIt(newPath, sensorid);
                    }
                }

                return globalclass.createData(sensorid);
            }

            return true;
        }

        /// <summary>
        /// Tries up to three times to delete the live sensor&lt;id&gt;.wdf, waiting 500 ms before
        /// each attempt and another 500 ms after each failure, so a file that stays locked returns
        /// false after about 2.5 s. File.Delete does not throw for a missing file, so an absent
        /// file counts as success.
        /// </summary>
        public static bool deleteData(int sensorid)
        {
            int attempt = 0;

            while(true)
            {
                ++attempt;

                try
                {
                    Thread.Sleep(500);
                    File.Delete(Application.StartupPath + "\\sensor" + sensorid + ".wdf");
                }
                catch
                {
                    if(attempt >= 3)
                    {
                        return false;
                    }
                    else
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                }

                break;
            }            

            return true;
        }
        
        /// <summary>
        /// Renames this sensor's .txt exports to the "oldsensor" form. It also renames matching
        /// .wdf copies in datacopypath that contain this machine's name. A failed rename is shown
        /// in a message box and returns false.
        /// </summary>
        public static bool archiveIt(string newPath, int sensorid)
        {
            try
            {                
                string[] filenames = Directory.GetFiles(newPath, "*.txt", SearchOption.TopDirectoryOnly);

                foreach (string filename in filenames)
                {
                    // Matches this sensor's exports but skips ones already renamed, since
                    // oldsensor<id>_ also contains sensor<id>_; the Replace then inserts old
                    // before each occurrence of sensor in the path.
                    if (filename.ToLower().Contains("sensor" + sensorid.ToString() + "_") 
                        && !filename.ToLower().Contains("oldsensor" + sensorid.ToString() + "_"))
                    {
                        File.Move(filename, filename.Replace("sensor", "oldsensor"));                            
                    }
                }

                if (globalclass.datacopypath != "")
                {
                    filenames = Directory.GetFiles(globalclass.datacopypath, "*.wdf", SearchOption.TopDirectoryOnly);

                    foreach (string filename in filenames)
                    {
                        // Only .wdf copies whose names contain this computer's name and
                        // Config.sensorname followed by the id and an underscore are renamed,
                        // skipping ones already prefixed with old. The tests ignore case, but the
                        // Replace that builds the new name is case-sensitive.
                        if (filename.ToLower().Contains(System.Environment.MachineName.ToString().ToLower())
                           && filename.ToLower().Contains(Config.sensorname.ToLower() + sensorid.ToString() + "_")
                           && !filename.ToLower().Contains("old" + Config.sensorname.ToLower() + sensorid.ToString() + "_"))
                        {

                            File.Move(filename, filename.Replace(Config.sensorname, "old" + Config.sensorname));
                        }
                    }
                }
            }                
            catch (Exception ex)
            {
                // Any failure ends the whole pass, so renames done before it stay in place.
                MessageBox.Show("Error archiving files" + Environment.NewLine + Environment.NewLine + ex.Message);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Moves each .txt export of this sensor, current or archived, into archiveFolder under its
        /// own file name. The first failed move, including a name already present in archiveFolder,
        /// returns false with earlier moves kept; an error listing newPath is not caught.
        /// </summary>
        public static bool archiveToFolder(string newPath, string archiveFolder, int sensorid)
        {
            string[] filenames = Directory.GetFiles(newPath, "*.txt", SearchOption.TopDirectoryOnly);

            foreach (string filename in filenames)
            {
                if (filename.ToLower().Contains("sensor" + sensorid.ToString() + "_")
                    || filename.ToLower().Contains("oldsensor" + sensorid.ToString() + "_"))
                {
                    // Takes the text after the last backslash as the bare file name.
                    string basefilename = filename.Substring(filename.LastIndexOf("\\")+1);
                    try
                    {                        
                        File.Move(filename, archiveFolder  + "\\" + basefilename);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Opens an append-mode writer on datapath, creating the file if needed, and stores it in
        /// senconns at the sensor's slot, replacing whatever was there. Any exception, including an
        /// id outside 0–499, returns false. The writer is not closed here.
        /// </summary>
        public static bool sensordataconnect(string datapath, int sensorid)
        {            
            try
            {                
                globalclass.senconns[sensorid] = new StreamWriter(datapath, true, System.Text.Encoding.Default);
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Resets the live file to the blsensor.wdf template beside the executable. The old file is
        /// deleted first, ignoring errors, because File.Copy does not overwrite; if that delete
        /// failed or the template is missing, the copy throws and false is returned.
        /// </summary>
        public static bool createData(int sensorid)
        {
            try
            {
                try
                {
                    File.Delete(Application.StartupPath + "\\sensor" + sensorid.ToString() + ".wdf");
                }
                catch { }

                File.Copy(Application.StartupPath + "\\blsensor.wdf", Application.StartupPath + "\\sensor" + sensorid.ToString() + ".wdf");

                // The flag is only set here; nothing in this class reads or clears it.
                globalclass.recreateData = true;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cuts a sensor's live data back to readings numbered below samplestartno. Everything
        /// after the first line is read into memory before the file is recreated from the template,
        /// whose own first line replaces the old header, and the kept lines are then appended. With
        /// samplestartno 100, lines numbered 98 and 99 are kept and 100 onward dropped.
        /// </summary>
        public static bool rebuildFile(int sensorid, uint samplestartno)
        {
            string data = "";

            TextReader oldsensor;
            TextWriter newsensor;

            oldsensor= new StreamReader(Application.StartupPath + "\\sensor" + sensorid.ToString() + ".wdf");

            oldsensor.ReadLine();

            data = oldsensor.ReadToEnd();

            oldsensor.Close();
            oldsensor.Dispose();

            // If deleting or recreating fails, false is returned with the old readings held only
            // in memory, and the file is left as deleteData or createData left it.
            if (deleteData(sensorid))
            {
                if (!createData(sensorid))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            bool success = true;

            string datafile = data;

            string[] sarray = datafile.Split('\n');
            string[] values = null;

            // Append mode keeps the template's contents at the top of the new file.
            newsensor = new StreamWriter(Application.StartupPath + "\\sensor" + sensorid.ToString() + ".wdf", true, System.Text.Encoding.Default);

            for (int n = 0; n < sarray.Length; n++)
            {
                values = sarray[n].Replace('\r', ' ').Split(',');

                // Lines with four or more fields are tested, the fourth being the sample number;
                // shorter lines, such as the empty one after the final newline, are not written
                // back.
                if(values.Length > 3)
                {
                    try
                    {
                        if (Convert.ToInt32(values[3]) < samplestartno)
                        {
                            // The '\r' becomes a space that Trim removes, so WriteLine ends each
                            // kept line with the platform newline.
                            newsensor.WriteLine(sarray[n].Replace('\r', ' ').Trim());
                        }
                    }
                    catch (Exception ex)
                    {
                        // A sample number that is not an integer stops the rebuild. The id, the
                        // cut-off, the whole old data and the error message go to a time-stamped
                        // rebuilderror file beside the executable, and false is returned. Lines
                        // appended before it stay in the file, and lines after it are not written
                        // back.
                        DateTime dt = DateTime.Now;
                        TextWriter error = new StreamWriter(Application.StartupPath + "\\rebuilderror_" + dt.Day + "_" + dt.Month + "_" + dt.Year + "_" + dt.Hour + "_" + dt.Minute + "_" + dt.Second + ".txt", false, System.Text.Encoding.Default);
                        error.WriteLine("sensorid: " + sensorid);
                        error.WriteLine("samplestartno: " + samplestartno);
                        error.Write(datafile + "\n");
                        error.Write(ex.Message);
                        error.Close();

                        success = false;
                        break;
                    }
                }
            }

            newsensor.Close();
            newsensor.Dispose();

            return success;
        }

        /// <summary>
        /// Converts and rounds to one decimal: 21.3 °C gives 1.8·21.3 + 32 = 70.34, returned as
        /// 70.3. createCSV relies on this rounding when it formats Fahrenheit readings and
        /// thresholds.
        /// </summary>
        public static double CelsiusToFahrenheit(double c)
        {
            double f = Math.Round(((1.8 * c) + 32), 1);
            return Math.Round(f, 1);
        }
        
        /// <summary>
        /// Returns false at the first character that is not a Unicode letter or digit or one of - +
        /// # _ ( ) @ &amp;. Whitespace trims to an empty string and is skipped, so "Room 1" passes
        /// while "Room/1" fails, and an empty name returns true.
        /// </summary>
        public static bool checkValidCharacters(string name)
        {
            string nextchar = "";

            bool valid = true;
            
            for (int m = 0; m < name.Length; m++)
            {
                nextchar = name.Substring(m, 1).Trim();
                if (nextchar != "")
                {
                    if (Char.IsLetter(Convert.ToChar(nextchar)) || (Char.IsNumber(Convert.ToChar(nextchar))) ||
                        nextchar == "-" || nextchar == "+" || nextchar == "#" || nextchar == "_" || nextchar == "(" ||
                        nextchar == ")" || nextchar == "@" || nextchar == "&")
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                        break;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Looks for the .NET Framework 3.5 setup key under HKEY_LOCAL_MACHINE and its Version
        /// value. OpenSubKey returns null for a missing key, so a missing key and a missing value
        /// both raise an exception that the catch turns into false. The version text itself is not
        /// checked.
        /// </summary>
        public static bool IsNet35Installed()
        {
            RegistryKey rk;

            try
            {
                rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.5", false);
                string var = rk.GetValue("Version").ToString();
                rk.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
