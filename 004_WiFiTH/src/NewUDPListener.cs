/*
 * Receives UDP datagrams from networked temperature and humidity loggers on port 8010, identifies
 * each sender by the six bytes at offset 4 against the static loggers table built from the sensors
 * database table, replies with an acknowledgement or a settings message, and stores readings in
 * per-sensor .wdf text files and in the sensors table. The form is a tiny borderless window whose
 * Load event opens the socket. OnReceive runs on socket callback threads and re-arms itself;
 * checkMac marks a sensor busy, and setAlarm, saveBattery or saveReadings clear that flag and
 * decrement the shared packetsProc counter. Shutdown is timer driven: checkCloseTimer polls the
 * closing table, timer1 waits for packetsProc to reach zero (capped by timeOutTimer) and hands
 * control back to the parent, and timer2 rebuilds the socket after receive or send errors.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Data.OleDb;
using System.Threading;

namespace WiFi_TH
{
    public partial class NewUDPListener : Form
    {
        /// <summary>
        /// Header of a type-1 datagram as unpacked by fromMessage1Bytes from the first 44 bytes:
        /// product ID at 0–3, source ID at 4–9, type at 10, number at 11, status at 12–15, then
        /// sample period, RSSI, sample start number, sample time and sample count. The samples
        /// themselves follow the header from byte 44 and are copied out separately by OnReceive.
        /// </summary>
        public struct message1
        {
            /// <summary>
            /// Bytes 2 and 3 of the product ID select the sample layout throughout this class:
            /// pairs (2,1), (3,1), (4,1), (6,1) and (7,1) carry two bytes per sample, all other
            /// products four bytes.
            /// </summary>
            public byte[] ProductID;
            /// <summary>
            /// Six bytes that checkMac also reads straight from the raw datagram; formatted by
            /// BitConverter with dots in place of dashes they become the key matched against
            /// loggers.maccode and sensors.macaddress.
            /// </summary>
            public byte[] SourceId;
            /// <summary>
            /// Set from byte 10, which OnReceive has already checked to be 1 before this struct is
            /// filled.
            /// </summary>
            public byte MessageType;
            /// <summary>
            /// Echoed unchanged into every reply built from this header.
            /// </summary>
            public byte MessageNumber;
            /// <summary>
            /// Bit field read with shifts: bit 1 clear sets noprobe, bits 3–6 give a battery step,
            /// any of bits 7–10 sets alarmon, and bit 18 is stored as insync -1 and withholds the
            /// settings reply in OnReceive.
            /// </summary>
            public UInt32 Status;
            /// <summary>
            /// Filled by BitConverter.ToString, so it holds dash-separated hex pairs of bytes 16–27
            /// rather than the characters; no shown code reads it.
            /// </summary>
            public string SensorName;
            /// <summary>
            /// Seconds between samples; saveReadings advances each sample's timestamp by this value
            /// and steps back by it once after the loop.
            /// </summary>
            public UInt16 samplePeriod;
            /// <summary>
            /// Stored as RSSI times 10 in sensors.rssi by saveReadings.
            /// </summary>
            public byte RSSI;
            /// <summary>
            /// Compared with the cached maxsamplestart to spot a repeated or restarted batch; zero
            /// makes saveReadings rebuild the sensor's CSV first.
            /// </summary>
            public UInt32 SampleStartNumber;
            /// <summary>
            /// Seconds from the epoch used in the code to the first sample; zero makes saveReadings
            /// count the first timestamp back from the receive time instead.
            /// </summary>
            public Int32 TimeOfSample;
            /// <summary>
            /// Number of samples after the header; zero makes OnReceive call saveBattery instead of
            /// saveReadings, and OnReceive caps it by what fits in the buffer.
            /// </summary>
            public UInt16 NoOfSamples;
        }

        /// <summary>
        /// Type-2 datagram header unpacked by fromMessage2Bytes: the same first 16 bytes as
        /// message1, then four data bytes with the current reading and alarm limits at bytes 20–25.
        /// setAlarm is the only consumer.
        /// </summary>
        public struct message2
        {
            public byte[] ProductID;
            public byte[] SourceId;
            public byte MessageType;
            public byte MessageNumber;
            public UInt32 Status;
            /// <summary>
            /// Bytes 0–1 hold the signed raw temperature; byte 2, or bytes 2–3 for product (8,1),
            /// hold humidity, as decoded in setAlarm.
            /// </summary>
            public byte[] Data;
            public Int16 TempHighAlarm;
            public Int16 TempLowAlarm;
            public byte HumidHighAlarm;
            public byte HumidLowAlarm;
        }

        /// <summary>
        /// Reply packed into 24 bytes by getMessage3Bytes; OnReceive sends it as the plain
        /// acknowledgement for test packets, type-2 messages and type-1 messages that need no
        /// settings.
        /// </summary>
        public struct message3
        {
            public byte[] ProductID;
            /// <summary>
            /// Set to the sender's SourceId array so the reply names the logger that sent the
            /// datagram.
            /// </summary>
            public byte[] TargetID;
            public byte MessageType;
            public byte MessageNumber;
            /// <summary>
            /// Copied from the received status, then bit 19 is cleared and bit 20 set or cleared
            /// before sending.
            /// </summary>
            public UInt32 Status;
            /// <summary>
            /// Sent as four zero bytes by every caller in this class.
            /// </summary>
            public byte[] SourceIP;
            /// <summary>
            /// Whole seconds from the epoch in the code to local DateTime.Now, written low byte
            /// first.
            /// </summary>
            public Int32 TimeReference;
        }

        /// <summary>
        /// Settings reply packed into 46 bytes by getMessage4Bytes: the message3 fields followed by
        /// a 12-byte name, sample period, transmit rate and the four alarm limits taken from
        /// sensorsup.
        /// </summary>
        public struct message4
        {
            public byte[] ProductID;
            public byte[] TargetID;
            public byte MessageType;
            public byte MessageNumber;
            public UInt32 Status;
            public byte[] SourceIP;
            public Int32 TimeReference;
            /// <summary>
            /// Exactly 12 bytes, one per character code of sensorsup.sensorname, padded with zeros.
            /// </summary>
            public byte[] SensorName;
            public UInt16 SamplePeriod;
            /// <summary>
            /// Filled from sensorsup column 3, nosamples.
            /// </summary>
            public UInt16 TxRate;
            /// <summary>
            /// Tenths of a degree: a limit of 25.5 in the database is sent as 255, and -10 as -100.
            /// </summary>
            public Int16 TempHighAlarm;
            public Int16 TempLowAlarm;
            /// <summary>
            /// Whole-percent limits copied from sensorsup humidmax and humidmin.
            /// </summary>
            public byte HumidHighAlarm;
            public byte HumidLowAlarm;
        }

        /// <summary>
        /// Extended settings reply packed into 56 bytes by getMessage5Bytes and sent only to
        /// product (3,1): the message4 fields plus four alarm delays, a probe selection byte and an
        /// audit byte.
        /// </summary>
        public struct message5
        {
            public byte[] ProductID;
            public byte[] TargetID;
            public byte MessageType;
            public byte MessageNumber;
            public UInt32 Status;
            public byte[] SourceIP;
            public Int32 TimeReference;
            public byte[] SensorName;
            public UInt16 SamplePeriod;
            public UInt16 TxRate;
            public Int16 TempHighAlarm;
            public Int16 TempLowAlarm;
            public byte HumidHighAlarm;
            public byte HumidLowAlarm;
            /// <summary>
            /// All four delays are filled from the single sensorsup.alarmdelay column.
            /// </summary>
            public UInt16 TempHighAlarmDelay;
            public UInt16 TempLowAlarmDelay;
            public UInt16 HumidHighAlarmDelay;
            public UInt16 HumidLowAlarmDelay;
            /// <summary>
            /// Taken from sensorsup.probetype.
            /// </summary>
            public byte ProbeSelection;
            /// <summary>
            /// Taken from sensorsup.audit.
            /// </summary>
            public byte audit;
        }

        public delegate void myDelegate();

        /// <summary>
        /// Shared in-memory copy of the sensors table with columns maccode, sensorid, temperature,
        /// humidity, maxreaddate, maxrecdate, maxsamplestart, busy and inerror, addressed by index
        /// 0–8 everywhere in this class. getSensors replaces it; checkMac and the save methods read
        /// and edit its rows from callback threads.
        /// </summary>
        public static DataTable loggers = new DataTable();

        /// <summary>
        /// Wait flag for the retry loops in saveReadings and raiseError: they clear it, enable
        /// timer3 and pump messages until timer3_Tick sets it, a pause of about one timer3
        /// interval.
        /// </summary>
        bool gobuild
        {
            get;
            set;
        }

        /// <summary>
        /// Set by timer1_Tick so that the FormClosing handler skips its own wait for pending
        /// packets.
        /// </summary>
        private bool forceClose
        {
            get;
            set;
        }
        /// <summary>
        /// Owning window; timer1_Tick calls its hidelistener with restartUDP when shutdown is
        /// complete.
        /// </summary>
        private outerwin m_parent
        {
            get;
            set;
        }

        /// <summary>
        /// Any-address endpoint on port 8010 whose boxed copy epSender is handed to every
        /// BeginReceiveFrom as the sender slot.
        /// </summary>
        private IPEndPoint ipeSender = new IPEndPoint(IPAddress.Any, 8010);
        private EndPoint epSender;
        /// <summary>
        /// Datagram buffer of 1400 bytes; OnReceive assigns a new array before each re-arm so the
        /// next receive never writes into the array the current callback is parsing.
        /// </summary>
        private byte[] receivedBytes = new byte[1400];
        private Socket serverSocket;
        /// <summary>
        /// Passed to the parent by timer1_Tick; set when startup, a rebuild or a file write fails.
        /// </summary>
        private bool restartUDP;
        /// <summary>
        /// Gate checked by OnReceive and before every send or re-arm; once true, a completing
        /// receive is dropped and nothing new is armed.
        /// </summary>
        private bool closing;
        /// <summary>
        /// Not written by lookupips, whose local list of the same name hides this field.
        /// </summary>
        public static string hostip;
        /// <summary>
        /// Parallel arrays filled by lookupips: hostips[i] is a local IPv4 address and subnets[i]
        /// its mask.
        /// </summary>
        public static string[] hostips;
        public static string[] subnets;
        private int delsensorid;
        private bool doneReset;
        private message1 delheader;
        private byte[] delreads;
        /// <summary>
        /// Cut-off for computed start times in saveReadings: a first-sample time earlier than this
        /// is replaced by now minus the batch length.
        /// </summary>
        private DateTime checkdate = new DateTime(2012, 03, 23, 0, 0, 0);

        /// <summary>
        /// Count of datagrams accepted by checkMac with result 2 and not yet finished; the shutdown
        /// paths wait for zero, and timeOutTimer forces it to zero after 10 seconds.
        /// </summary>
        private short packetsProc;

        /// <summary>
        /// Rebuilds the static loggers table from the sensors table and, for sensors with no stored
        /// temperature, recovers the latest values from the end of the sensor's .wdf file or
        /// creates the file from the blsensor.wdf template. Returns false only when a CSV
        /// regeneration through globalclass.createCSV fails on the backward-scan path; otherwise it
        /// clears globalclass.recreateData and returns true.
        /// </summary>
        public bool getSensors()
        {
            bool createError = false;
            // The previous table is disposed and replaced, so DataViews or rows obtained from it
            // before this call refer to the old table.
            loggers.Dispose();
            loggers = new DataTable();
            // Column order 0–8 defined here is the index order every other method relies on, so it
            // must stay in this order.
            DataColumn dc = new DataColumn("maccode", Type.GetType("System.String"));
            DataColumn dc1 = new DataColumn("sensorid", Type.GetType("System.Int32"));
            DataColumn dc2 = new DataColumn("temperature", Type.GetType("System.Single"));
            DataColumn dc3 = new DataColumn("humidity", Type.GetType("System.Int32"));
            DataColumn dc4 = new DataColumn("maxreaddate", Type.GetType("System.DateTime"));
            DataColumn dc5 = new DataColumn("maxrecdate", Type.GetType("System.DateTime"));
            DataColumn dc6 = new DataColumn("maxsamplestart", Type.GetType("System.Int32"));
            DataColumn dc7 = new DataColumn("busy", Type.GetType("System.Int32"));
            DataColumn dc8 = new DataColumn("inerror", Type.GetType("System.Int32"));

            loggers.Columns.Add(dc);
            loggers.Columns.Add(dc1);
            loggers.Columns.Add(dc2);
            loggers.Columns.Add(dc3);
            loggers.Columns.Add(dc4);
            loggers.Columns.Add(dc5);
            loggers.Columns.Add(dc6);
            loggers.Columns.Add(dc7);
            loggers.Columns.Add(dc8);

            DataSet ds = new DataSet();
            // The query returns sensorid first and macaddress second, the reverse of the loggers
            // layout, so the copy below swaps indexes 0 and 1.
            OleDbDataAdapter adp = new OleDbDataAdapter("SELECT sensorid, macaddress, temperature, humidity, maxreaddate, maxrecdate, maxsamplestart, errorcode from sensors order by sensorid", globalclass.dbconn);
            adp.Fill(ds);
            // An empty sensors table leaves loggers with no rows, and checkMac then rejects every
            // datagram.
            if (ds.Tables.Count > 0)
            {

                foreach (DataRow ltr in ds.Tables[0].Rows)
                {

                    DataRow dr1;
                    dr1 = loggers.NewRow();
                    // Both key values are taken as strings; loggers column 1 is typed Int32, so
                    // the id string is converted back when assigned.
                    dr1[0] = ltr[1].ToString();
                    dr1[1] = ltr[0].ToString();
                    // A null temperature marks a sensor whose cached values must come from its
                    // data file; its columns 2–6 stay null here.
                    if (ltr[2] != System.DBNull.Value)
                    {
                        dr1[2] = ltr[2];
                        dr1[3] = ltr[3];
                        dr1[4] = ltr[4];
                        dr1[5] = ltr[5];
                        dr1[6] = ltr[6];
                    }
                    // Every sensor starts not busy; checkMac sets this flag while a datagram for
                    // it is being processed.
                    dr1[7] = 0;
                    // inerror becomes 1 for any positive errorcode and 0 for zero, negative or
                    // null.
                    if (ltr[7] != System.DBNull.Value)
                    {
                        if (Convert.ToInt32(ltr[7]) > 0)
                        {
                            dr1[8] = 1;
                        }
                        else
                        {
                            dr1[8] = 0;
                        }
                    }
                    else
                    {
                        dr1[8] = 0;
                    }
                    loggers.Rows.Add(dr1);

                    // Only sensors with a null temperature go through the file checks below.
                    if (ltr[2] == System.DBNull.Value)
                    {

                        // A sensor without a data file gets a copy of the blank template and keeps
                        // null cached values.
                        if (!System.IO.File.Exists(Application.StartupPath + "\\sensor" + ltr[0].ToString() + ".wdf"))
                        {
                            System.IO.File.Copy(Application.StartupPath + "\\blsensor.wdf", Application.StartupPath + "\\sensor" + ltr[0].ToString() + ".wdf");
                        }
                        else
                        {
                            //check for missed reads -------------

                            //read last sample start from file
                            if (globalclass.recreateData == false)
                            {
                                // Only the tail of the file is needed: the reader jumps to 90
                                // bytes before the end, so ReadToEnd returns at most those bytes.
                                StreamReader sr = new StreamReader(Application.StartupPath + "\\sensor" + ltr[0].ToString() + ".wdf");
                                try
                                {
                                    // Seeking before the start throws for files shorter than 90
                                    // bytes; the empty catch then leaves the position at 0 and the
                                    // whole file is read.
                                    sr.BaseStream.Seek(-90, SeekOrigin.End);
                                }
                                catch { }
                                // The tail usually begins mid-line; only the last complete line is
                                // used.
                                string txt = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                                string lastline = "";
                                int lastlinepos = -1;
                                // Two characters or fewer yield no line and leave the cached
                                // values null.
                                if (txt.Length > 2)
                                {
                                    try
                                    {
                                        // Drops the final two characters, the line break after the
                                        // last record, so LastIndexOf finds the break before it;
                                        // the text after that break is the last line.
                                        txt = txt.Substring(0, txt.Length - 2);
                                        lastlinepos = txt.LastIndexOf('\n');
                                        lastline = txt.Substring(lastlinepos + 1);
                                    }
                                    catch
                                    {
                                        dr1.AcceptChanges();
                                        if (globalclass.createCSV(Convert.ToInt32(ltr[0]), false, true, false))
                                        {
                                            DataView dv = new DataView(loggers);
                                            dv.RowStateFilter = DataViewRowState.CurrentRows;
                                            for (int j = 0; j < dv.Count; j++)
                                            {
                                                if (dv[j][1].ToString() == dc1.ToString())
                                                {
                                                    dr1 = dv[j].Row;
                                                    break;
                                                }
                                            }
                                            dv.Dispose();
                                        }
                                    }
                                    // A last line containing 'time' is not parsed, so the cached
                                    // values stay null.
                                    if (!lastline.Contains("time")) //when maxreaddate changed in database accidentally
                                    {
                                        // A record has five comma-separated fields: first-sample
                                        // time, temperature, humidity, sample start number and
                                        // receive time, as in 'Y-M-D h:m:s,21.5,45,120,Y-M-D
                                        // h:m:s'.
                                        string[] split = lastline.Split(',');
                                        if (split.Length == 5)
                                        {
                                            try
                                            {
                                                // Temperature is parsed with the invariant culture
                                                // because the writers force '.' as separator; field
                                                // 0 gives maxreaddate, field 4 maxrecdate and field
                                                // 3 maxsamplestart.
                                                dr1[2] = Convert.ToSingle(split[1], CultureInfo.InvariantCulture);
                                                dr1[3] = Convert.ToInt32(split[2]);
                                                string[] split2 = split[0].Split(' ');
                                                string[] split3 = split2[0].Split('-');
                                                string[] split4 = split2[1].Split(':');
                                                // Dates are split by hand on space, '-' and ':'
                                                // because the writers produce unpadded parts such as
                                                // 5:7:3 rather than a fixed pattern.
                                                DateTime dt = new DateTime(Convert.ToInt32(split3[0]), Convert.ToInt32(split3[1]), Convert.ToInt32(split3[2]), Convert.ToInt32(split4[0]), Convert.ToInt32(split4[1]), Convert.ToInt32(split4[2]));
                                                split2 = split[4].Split(' ');
                                                split3 = split2[0].Split('-');
                                                split4 = split2[1].Split(':');
                                                DateTime dt2 = new DateTime(Convert.ToInt32(split3[0]), Convert.ToInt32(split3[1]), Convert.ToInt32(split3[2]), Convert.ToInt32(split4[0]), Convert.ToInt32(split4[1]), Convert.ToInt32(split4[2]));
                                                dr1[4] = dt;
                                                dr1[5] = dt2;
                                                // maxsamplestart from field 3 is what saveReadings
                                                // compares the next batch number against.
                                                dr1[6] = Convert.ToInt32(split[3]);
                                            }
                                            catch
                                            {
                                                // somethings not right create new file
                                                dr1.AcceptChanges();
                                                // On a parse failure the file is regenerated by
                                                // createCSV; a false result here does not set
                                                // createError.
                                                if (globalclass.createCSV(Convert.ToInt32(ltr[0]), false, true, false))
                                                {
                                                    DataView dv = new DataView(loggers);
                                                    dv.RowStateFilter = DataViewRowState.CurrentRows;
                                                    for (int j = 0; j < dv.Count; j++)
                                                    {
                                                        if (dv[j][1].ToString() == dc1.ToString())
                                                        {
                                                            dr1 = dv[j].Row;
                                                            break;
                                                        }
                                                    }
                                                    dv.Dispose();
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Lines with another field count, such as six-field
                                            // lines carrying a brownout flag, are skipped by
                                            // walking back one line at a time until a five-field
                                            // line appears.
                                            do
                                            {
                                                try
                                                {
                                                    // lastlinepos - 1 also drops the carriage return
                                                    // before the line break; when no break is left the
                                                    // Substring throws and the catch below regenerates
                                                    // the file.
                                                    txt = txt.Substring(0, lastlinepos - 1);
                                                    lastlinepos = txt.LastIndexOf('\n');
                                                    lastline = txt.Substring(lastlinepos + 1);
                                                    split = lastline.Split(',');
                                                }
                                                catch
                                                {
                                                    // somethings not right create new file
                                                    dr1.AcceptChanges();
                                                    if (globalclass.createCSV(Convert.ToInt32(ltr[0]), false, true, false))
                                                    {
                                                        DataView dv = new DataView(loggers);
                                                        dv.RowStateFilter = DataViewRowState.CurrentRows;
                                                        for (int j = 0; j < dv.Count; j++)
                                                        {
                                                            if (dv[j][1].ToString() == dc1.ToString())
                                                            {
                                                                dr1 = dv[j].Row;
                                                                break;
                                                            }
                                                        }
                                                        dv.Dispose();
                                                    }
                                                    else
                                                    {
                                                        // This failure and the one after the walk-back are
                                                        // the only ones that make getSensors return false.
                                                        createError = true;
                                                    }
                                                    // Leaves the scan; split still holds the last line
                                                    // examined, so the parse below may fail and fall
                                                    // into its catch.
                                                    break;
                                                }

                                            } while (split.Length != 5);
                                            // split is the five-field line found by the walk-back,
                                            // or the last line examined when the walk-back stopped
                                            // on a failure.
                                            try
                                            {
                                                dr1[2] = Convert.ToSingle(split[1], CultureInfo.InvariantCulture);
                                                dr1[3] = Convert.ToInt32(split[2]);
                                                string[] split2 = split[0].Split(' ');
                                                string[] split3 = split2[0].Split('-');
                                                string[] split4 = split2[1].Split(':');
                                                DateTime dt = new DateTime(Convert.ToInt32(split3[0]), Convert.ToInt32(split3[1]), Convert.ToInt32(split3[2]), Convert.ToInt32(split4[0]), Convert.ToInt32(split4[1]), Convert.ToInt32(split4[2]));
                                                split2 = split[4].Split(' ');
                                                split3 = split2[0].Split('-');
                                                split4 = split2[1].Split(':');
                                                DateTime dt2 = new DateTime(Convert.ToInt32(split3[0]), Convert.ToInt32(split3[1]), Convert.ToInt32(split3[2]), Convert.ToInt32(split4[0]), Convert.ToInt32(split4[1]), Convert.ToInt32(split4[2]));
                                                dr1[4] = dt;
                                                dr1[5] = dt2;
                                                dr1[6] = Convert.ToInt32(split[3]);
                                                dr1.AcceptChanges();
                                            }
                                            catch
                                            {
                                                dr1.AcceptChanges();
                                            }
                                            // After a walk-back the file is regenerated by
                                            // createCSV even when the parse succeeded; a failure
                                            // here makes getSensors return false.
                                            if (globalclass.createCSV(Convert.ToInt32(ltr[0]), false, true, false))
                                            {
                                                DataView dv = new DataView(loggers);
                                                dv.RowStateFilter = DataViewRowState.CurrentRows;
                                                for (int j = 0; j < dv.Count; j++)
                                                {
                                                    if (dv[j][1].ToString() == dc1.ToString())
                                                    {
                                                        dr1 = dv[j].Row;
                                                        break;
                                                    }
                                                }
                                                dv.Dispose();
                                            }
                                            else
                                            {
                                                createError = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Commits the row for sensors that needed recovery; rows that already had
                        // a temperature stay in the Added state, which the CurrentRows views used
                        // elsewhere still include.
                        dr1.AcceptChanges();
                    }

                }
            }

            if (createError)
            {
                return false;
            }

            // Clears the rebuild request so checkMac does not rebuild the table again on the next
            // datagram.
            globalclass.recreateData = false;
            return true;
        }

        
        /// <summary>
        /// Keeps the owner for the final hidelistener call; socket, tables and database state are
        /// set up later in NewUDPListener_Load.
        /// </summary>
        public NewUDPListener(outerwin frm1)
        {
            m_parent = frm1;
            InitializeComponent();
        }

        /// <summary>
        /// Resets the closing table used to coordinate shutdown through the database: inserts the
        /// row with id 1 and both flags 0 when the table is empty, otherwise sets request_close and
        /// safe_to_close to 0 on every row. checkCloseTimer_Tick later polls request_close, and the
        /// shutdown paths set safe_to_close back to 1.
        /// </summary>
        void checkClosing()
        {
            OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("SELECT count(*) from closing", globalclass.dbconn);
            int alteredstatus = Convert.ToInt32(bstrql.ExecuteScalar());
            bstrql.Dispose();
            if (alteredstatus <= 0)
            {
                // Errors from the insert are ignored, leaving the table as it was.
                bstrql = new System.Data.OleDb.OleDbCommand("INSERT INTO closing(closeid,request_close,safe_to_close) VALUES (1,0,0)", globalclass.dbconn);
                try
                {
                    bstrql.ExecuteNonQuery();
                }
                catch { }
            }
            else
            {
                // No key filter: every row in the table is reset.
                bstrql = new System.Data.OleDb.OleDbCommand("UPDATE closing set request_close = 0, safe_to_close = 0", globalclass.dbconn);
                try
                {
                    bstrql.ExecuteNonQuery();
                }
                catch { }
            }
            bstrql.Dispose();
        }

        /// <summary>
        /// Startup sequence: reset the closing table, clear the socket rebuild request and busy
        /// flags, rebuild loggers, then open the socket. Any failure writes a debug file named by
        /// the current day, month, year, hour and minute and schedules shutdown through timer1 with
        /// restartUDP set.
        /// </summary>
        private void NewUDPListener_Load(object sender, EventArgs e)
        {
            //write to database that listener is now open
            checkClosing();
            // Clears a rebuild request left from a previous listener before the socket exists, so
            // timer2 does not act on it.
            globalclass.restartlisten = false;

            // Runs against the loggers table left by an earlier listener, since the static table
            // survives between instances; getSensors then rebuilds it with every busy flag at 0.
            resetBusy();

            // A false result skips the socket entirely and goes straight to the shutdown path
            // below.
            if (getSensors())
            {
                try
                {
                    // Switches off the cross-thread check for every control in the process,
                    // because OnReceive and the save methods run on socket callback threads and
                    // enable form timers from there.
                    System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                    // UDP socket bound to all IPv4 interfaces on port 8010.
                    serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    IPEndPoint ipeServer = new IPEndPoint(IPAddress.Any, 8010);

                    byte[] byTrue = { 0 };
                    byte[] byOut = { 0 };
                    // On NT-based Windows an IOControl with a one-byte zero input is applied
                    // before binding; the code is cast unchecked because it exceeds the int range.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        serverSocket.IOControl(unchecked((int)0x9800000C), byTrue, byOut);
                    serverSocket.Bind(ipeServer);
                    // epSender is passed by reference to every BeginReceiveFrom; the actual sender
                    // address is taken from EndReceiveFrom in OnReceive.
                    epSender = (EndPoint)ipeSender;
                    serverSocket.BeginReceiveFrom(this.receivedBytes, 0, this.receivedBytes.Length, SocketFlags.None, ref epSender, new AsyncCallback(this.OnReceive), epSender);
                }
                catch (Exception ex)
                {
                    DateTime modex = DateTime.Now;
                    // The file is overwritten if another error happened in the same minute.
                    TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debug_" + modex.Day + "_" + modex.Month + "_" + modex.Year + "_" + modex.Hour + "_" + modex.Minute + ".txt", false, System.Text.Encoding.Default);
                    txtwr.WriteLine("LOAD ERROR:");
                    txtwr.Write(ex.Message);
                    txtwr.Close();
                    txtwr.Dispose();
                    try
                    {
                        // Closing is wrapped in an empty catch because the socket may be null or
                        // half built at this point.
                        serverSocket.Close();
                    }
                    catch
                    { }
                    // These three settings make timer1 close the listener on its next tick and
                    // pass restartUDP as true to the parent.
                    restartUDP = true;
                    timer1.Enabled = true;
                    closing = true;
                }
            }
            else
            {
                DateTime modex = DateTime.Now;
                TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debug_" + modex.Day + "_" + modex.Month + "_" + modex.Year + "_" + modex.Hour + "_" + modex.Minute + ".txt", false, System.Text.Encoding.Default);
                txtwr.WriteLine("LOAD ERROR:");
                txtwr.Write("Error retrieving sensor data");
                txtwr.Close();
                txtwr.Dispose();
                try
                {
                    // serverSocket has not been created on this path, so the close normally throws
                    // and the empty catch absorbs it.
                    serverSocket.Close();
                }
                catch
                {

                }
                restartUDP = true;
                timer1.Enabled = true;
                closing = true;
            }
        }

        public void myMethod()
        {

        }

        /// <summary>
        /// Unless globalclass.inDates is set or timer1 has already taken over, stops new receives,
        /// pumps messages until packetsProc reaches zero or timeOutTimer zeroes it after 10
        /// seconds, then writes safe_to_close = 1 to the closing table.
        /// </summary>
        private void NewUDPListener_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (globalclass.inDates == false && forceClose == false)
            {
                closing = true;
                // Started before the wait so a count that never reaches zero holds the close for
                // at most one timeOutTimer interval.
                timeOutTimer.Enabled = true;
                // DoEvents keeps timers and UI events running during the wait, so timeOutTimer can
                // still fire while callbacks on other threads finish and decrement the counter.
                do
                {
                    System.Windows.Forms.Application.DoEvents();
                } while (packetsProc > 0);
                // safe_to_close 1 is written only after the wait; timer1_Tick writes the same
                // value on its path.
                OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("UPDATE closing set safe_to_close = 1", globalclass.dbconn);
                bstrql.ExecuteNonQuery();
                bstrql.Dispose();
            }
            else
            {
                closing = false;
            }
            // If the close was cancelled, closing is cleared so receives carry on.
            if (e.Cancel)
            {
                closing = false;
            }
        }

        /// <summary>
        /// Callback for each completed receive. checkMac classifies the sender (0 unknown, busy or
        /// failed, 1 one-shot test MAC, 2 known sensor now marked busy), the matching sensors and
        /// sensorsup rows are loaded, the next receive is armed early, a reply goes back to the
        /// sender, and for result 2 the data is handed to saveReadings, saveBattery or setAlarm.
        /// Any uncaught exception is logged and sets globalclass.restartlisten with timer2 enabled,
        /// which closes and rebuilds the socket.
        /// </summary>
        private void OnReceive(IAsyncResult ar)
        {
            // Once closing is set the completed receive is dropped without EndReceiveFrom and no
            // further receive is armed.
            if (!closing)
            {
                try
                {
                    // Fresh endpoint that EndReceiveFrom fills with the sender's address and port;
                    // every reply is sent back to it.
                    IPEndPoint ipeRemote = new IPEndPoint(IPAddress.Any, 0);
                    EndPoint epRemote = (EndPoint)ipeRemote;
                    try
                    {
                        // Errors from ending the receive are ignored, so the buffer still goes
                        // through checkMac with whatever it holds.
                        serverSocket.EndReceiveFrom(ar, ref epRemote);
                    }
                    catch { }

                    // Must run before the buffer is replaced, since it reads the sender ID from
                    // bytes 4–9 of receivedBytes.
                    int checkmac = checkMac(this.receivedBytes);
                    // Refreshes the static hostips and subnets lists on every datagram that passes
                    // the closing check.
                    lookupips();
                    if (checkmac > 0)
                    {
                        // Only result 2 is counted; the save methods decrement the counter when
                        // they finish.
                        if (checkmac > 1)
                        {
                            // Written through Convert.ToInt16 because the field is a short; the
                            // save methods change it from other callback threads.
                            packetsProc = Convert.ToInt16(packetsProc + 1);
                        }
                        message1 msg1;
                        message2 msg2;
                        byte[] readings = new byte[0];
                        DataTable instrument = new DataTable();
                        DataTable instrumentup = new DataTable();

                        // The sensor's current settings and flags, read later by position: 0
                        // updated, 1 resetalarm, 16 sensorid.
                        OleDbDataAdapter oadap = new OleDbDataAdapter("SELECT updated,resetalarm,sensorname,tempunit,sampleperiod,nosamples,tempmaxalarm,tempmax,tempminalarm,tempmin,humidmaxalarm,humidmax,humidminalarm,humidmin,tempalarmhold,humidalarmhold,sensorid,audit from sensors where sensors.macaddress = @macaddress", globalclass.dbconn);
                        // The parameter is the sender ID as hex pairs joined by dots, the format
                        // stored in macaddress.
                        oadap.SelectCommand.Parameters.AddWithValue("@macaddress", BitConverter.ToString(this.receivedBytes, 4, 6).Replace('-', '.'));

                        try
                        {
                            // A failed query is ignored and leaves the table empty.
                            oadap.Fill(instrument);
                            oadap.Dispose();
                        }
                        catch { }
                        DataRow instrumentrow;
                        try
                        {
                            // No matching row leaves instrumentrow null.
                            instrumentrow = instrument.Rows[0];
                        }
                        catch
                        {
                            instrumentrow = null;
                        }

                        // Pending settings from sensorsup, read later by position: 0 sensorname, 1
                        // tempunit, 2 sampleperiod, 3 nosamples, 4–13 alarm flags and limits, and
                        // by name probetype, alarmdelay and audit.
                        oadap = new OleDbDataAdapter("SELECT sensorname,tempunit,sampleperiod,nosamples,tempmaxalarm,tempmax,tempminalarm,tempmin,humidmaxalarm,humidmax,humidminalarm,humidmin,tempalarmhold,humidalarmhold,sensorid,probetype,alarmdelay,audit from sensorsup where sensorsup.macaddress = @macaddress", globalclass.dbconn);
                        oadap.SelectCommand.Parameters.AddWithValue("@macaddress", BitConverter.ToString(this.receivedBytes, 4, 6).Replace('-', '.'));
                        try
                        {
                            oadap.Fill(instrumentup);
                            oadap.Dispose();
                        }
                        catch { }
                        DataRow instrumentuprow;
                        try
                        {
                            instrumentuprow = instrumentup.Rows[0];
                        }
                        catch
                        {
                            instrumentuprow = null;
                        }

                        // Byte 10 is the message type; any value other than 1 is handled as a
                        // type-2 message.
                        if (this.receivedBytes[10] == 1) // if message 1
                        {
                            msg1 = new message1();
                            byte[] headerArr = new byte[44];
                            Array.Copy(this.receivedBytes, 0, headerArr, 0, 44);
                            msg1 = fromMessage1Bytes(headerArr);
                            // Products (2,1), (4,1), (6,1), (7,1) and (3,1) carry two bytes per
                            // sample; every other product carries four.
                            if (msg1.ProductID[2] == 2 && msg1.ProductID[3] == 1 || (msg1.ProductID[2] == 4 && msg1.ProductID[3] == 1 || (msg1.ProductID[2] == 6 && msg1.ProductID[3] == 1 || (msg1.ProductID[2] == 7 && msg1.ProductID[3] == 1 || (msg1.ProductID[2] == 3 && msg1.ProductID[3] == 1)))))
                            {
                                // The count is capped by what fits after the 44-byte header in the
                                // 1400-byte buffer, at most 678 two-byte or 339 four-byte samples;
                                // e.g. NoOfSamples 10 copies 20 bytes here.
                                int sampleCount = Math.Min((int)msg1.NoOfSamples, (this.receivedBytes.Length - 44) / 2);
                                readings = new byte[sampleCount * 2];
                                Array.Copy(this.receivedBytes, 44, readings, 0, sampleCount * 2);
                            }
                            else
                            {
                                int sampleCount = Math.Min((int)msg1.NoOfSamples, (this.receivedBytes.Length - 44) / 4);
                                readings = new byte[sampleCount * 4];
                                Array.Copy(this.receivedBytes, 44, readings, 0, sampleCount * 4);
                            }

                            // For a test packet the first sample is turned into display strings in
                            // globalclass.tempback and humidback.
                            if (checkmac == 1)
                            {
                                // The first sample starts right after the 44-byte header.
                                Int16 testreading = BitConverter.ToInt16(this.receivedBytes, 44);
                                // Raw values are tenths of a degree; the minimum Int16, -32768,
                                // gives -3276.8 and is shown as dashes.
                                double tempreading = Convert.ToDouble(testreading, CultureInfo.InvariantCulture) / 10;
                                if (tempreading == -3276.8)
                                {
                                    // tempunit 0 selects Fahrenheit through ctof, any other value
                                    // Celsius.
                                    if (globalclass.tempunit == 0)
                                    {
                                        globalclass.tempback = "--°F";
                                    }
                                    else
                                    {
                                        globalclass.tempback = "--°C";
                                    }
                                }
                                else
                                {
                                    if (globalclass.tempunit == 0)
                                    {
                                        // Product (2,1) keeps one decimal; other products go
                                        // through roundit, which snaps the value to a whole or
                                        // half degree, e.g. 70.7 becomes 70.5.
                                        if (msg1.ProductID[2] == 2 && msg1.ProductID[3] == 1)
                                        {
                                            double carfor = ctof(tempreading);
                                            globalclass.tempback = carfor.ToString().Replace(",", ".") + "°F";
                                        }
                                        else
                                        {
                                            double carfor = ctof(tempreading);
                                            globalclass.tempback = roundit(carfor.ToString().Replace(",", ".")) + "°F";
                                        }

                                    }
                                    else
                                    {
                                        if (msg1.ProductID[2] == 2 && msg1.ProductID[3] == 1)
                                        {
                                            globalclass.tempback = tempreading.ToString().Replace(",", ".") + "°C";
                                        }
                                        else
                                        {
                                            globalclass.tempback = roundit(tempreading.ToString().Replace(",", ".")) + "°C";
                                        }
                                    }
                                }

                                // Byte 46 is shown as the humidity percentage.
                                globalclass.humidback = this.receivedBytes[46] + "%";
                            }

                            // A new buffer is armed before replying and saving so the next
                            // datagram can arrive while this one is processed; header and samples
                            // were already copied out.
                            byte[] data = new byte[1400];
                            receivedBytes = data;
                            Int16 tries = 0;
                            if (!closing)
                            {
                                // Up to three attempts; after the third failure a debug file is
                                // written, the socket closed, closing set and timer1 enabled so
                                // the listener shuts down.
                                while (true)
                                {
                                    tries++;
                                    try
                                    {
                                        // The same epSender reference and the new buffer are
                                        // passed, with OnReceive again as the callback.
                                        serverSocket.BeginReceiveFrom(this.receivedBytes, 0, this.receivedBytes.Length, SocketFlags.None, ref epSender, new AsyncCallback(this.OnReceive), epSender);
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        if (tries >= 3)
                                        {
                                            DateTime today = DateTime.Now;
                                            TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debugsend_" + today.Day + "_" + today.Month + "_" + today.Year + "_" + today.Hour + "_" + today.Minute + ".txt", false, System.Text.Encoding.Default);
                                            txtwr.WriteLine("BEGIN RECEIVE ERROR:");
                                            txtwr.Write(ex.Message);
                                            txtwr.Close();
                                            txtwr.Dispose();
                                            try
                                            {
                                                serverSocket.Close();
                                            }
                                            catch
                                            { }
                                            closing = true;
                                            timer1.Enabled = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            String ipend = ((System.Net.IPEndPoint)epRemote).Address.ToString();
                            string[] split = ipend.Split('.');

                            if (checkmac != 1) //if not test packet
                            {
                                // A settings reply is sent when sensors.updated is 1 and status
                                // bit 18 of the received message is clear; otherwise a plain
                                // acknowledgement follows.
                                if (instrumentrow[0].ToString() == "1" && ((msg1.Status >> 18) & 1) == 0)
                                {
                                    // send the new settings back to logger
                                    byte[] response;
                                    // Product (3,1) receives the longer message5 layout with alarm
                                    // delays, probe selection and audit bytes; other products
                                    // receive message4.
                                    if (msg1.ProductID[2] == 3 && msg1.ProductID[3] == 1)
                                    {
                                        message5 msg5 = new message5();
                                        msg5.ProductID = new byte[4];
                                        msg5.ProductID[0] = Convert.ToByte('C');
                                        msg5.ProductID[1] = Convert.ToByte('T');
                                        msg5.ProductID[2] = 32;
                                        msg5.ProductID[3] = 1;
                                        msg5.TargetID = new byte[6];
                                        // The six-byte array allocated above is replaced by the
                                        // sender's own SourceId array.
                                        msg5.TargetID = msg1.SourceId;
                                        msg5.MessageType = 5;
                                        msg5.MessageNumber = msg1.MessageNumber;
                                        // Starts from the logger's own status; the flags below
                                        // then set or clear single bits from sensorsup: bit 13
                                        // tempunit, 14 tempmaxalarm, 15 tempminalarm, 16
                                        // humidmaxalarm, 17 humidminalarm, 11 tempalarmhold, 12
                                        // humidalarmhold.
                                        msg5.Status = msg1.Status;

                                        msg5.SourceIP = new byte[4];
                                        msg5.SourceIP[0] = Convert.ToByte(0);
                                        msg5.SourceIP[1] = Convert.ToByte(0);
                                        msg5.SourceIP[2] = Convert.ToByte(0);
                                        msg5.SourceIP[3] = Convert.ToByte(0);
                                        // A flag column holding '1' sets its bit; any other value,
                                        // including null, clears it.
                                        if (instrumentuprow[1].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 8192;
                                        }
                                        else
                                        {
                                            // Each else branch ANDs with the complement of the
                                            // same bit: 4294959103 is all ones except 8192, so the
                                            // database value replaces whatever the logger sent.
                                            msg5.Status = msg5.Status & 4294959103;
                                        }

                                        if (instrumentuprow[4].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 16384;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4294950911;
                                        }

                                        if (instrumentuprow[6].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 32768;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4294934527;
                                        }

                                        if (instrumentuprow[8].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 65536;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4294901759;
                                        }

                                        if (instrumentuprow[10].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 131072;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4294836223;
                                        }

                                        if (instrumentuprow[12].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 2048;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4294965247;
                                        }

                                        if (instrumentuprow[13].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 4096;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4294963199;
                                        }
                                        // Clears bit 19 (4294443007 is all ones except 524288);
                                        // every reply built in this method clears this bit.
                                        msg5.Status = msg5.Status & 4294443007;
                                        // Bit 20 (1048576) copies sensors.resetalarm; setAlarm and
                                        // saveReadings later write resetalarm back to 0.
                                        if (instrumentrow[1].ToString() == "1")
                                        {
                                            msg5.Status = msg5.Status | 1048576;
                                        }
                                        else
                                        {
                                            msg5.Status = msg5.Status & 4293918719;
                                        }

                                        // TimeReference is local DateTime.Now minus the epoch in
                                        // seconds, rounded by Convert.ToInt32.
                                        DateTime reftime = new DateTime(1970, 1, 1, 00, 00, 00, 0);
                                        DateTime currentTime = DateTime.Now;
                                        TimeSpan reftimeticks = currentTime.Subtract(reftime);
                                        int timeticks = Convert.ToInt32(reftimeticks.TotalSeconds);
                                        msg5.TimeReference = timeticks;
                                        msg5.SensorName = new byte[12];
                                        // Each character becomes one byte of its code, and the
                                        // loop below pads with zeros to exactly 12 bytes, e.g. a
                                        // 5-character name gives 5 code bytes and 7 zero bytes.
                                        int j = 0;
                                        string inname = instrumentuprow[0].ToString();
                                        foreach (char c in inname)
                                        {
                                            msg5.SensorName[j++] = Convert.ToByte(Convert.ToInt32(c));
                                        }
                                        // The padding loop runs 12 minus the name length times.
                                        for (int i = instrumentuprow[0].ToString().Length + 1; i < 13; i++)
                                        {
                                            msg5.SensorName[j++] = Convert.ToByte(0);
                                        }
                                        // SamplePeriod comes from sensorsup column 2 and TxRate
                                        // from column 3, nosamples.
                                        msg5.SamplePeriod = Convert.ToUInt16(instrumentuprow[2]);
                                        msg5.TxRate = Convert.ToUInt16(instrumentuprow[3]);
                                        // Limits are scaled to tenths and must fit Int16: 25.5
                                        // becomes 255, -10 becomes -100.
                                        msg5.TempHighAlarm = Convert.ToInt16((Convert.ToDouble(instrumentuprow[5], CultureInfo.InvariantCulture) * 10));
                                        msg5.TempLowAlarm = Convert.ToInt16((Convert.ToDouble(instrumentuprow[7], CultureInfo.InvariantCulture) * 10));
                                        msg5.HumidHighAlarm = Convert.ToByte(instrumentuprow[9]);
                                        msg5.HumidLowAlarm = Convert.ToByte(instrumentuprow[11]);
                                        // The same alarmdelay value is used for all four delays.
                                        msg5.TempHighAlarmDelay = Convert.ToUInt16(instrumentuprow["alarmdelay"]);
                                        msg5.TempLowAlarmDelay = Convert.ToUInt16(instrumentuprow["alarmdelay"]);
                                        msg5.HumidHighAlarmDelay = Convert.ToUInt16(instrumentuprow["alarmdelay"]);
                                        msg5.HumidLowAlarmDelay = Convert.ToUInt16(instrumentuprow["alarmdelay"]);

                                        // Named indexers here and positional ones above both refer
                                        // to the sensorsup query columns.
                                        msg5.ProbeSelection = Convert.ToByte(instrumentuprow["probetype"]);

                                        msg5.audit = Convert.ToByte(instrumentuprow["audit"]);
                                        // Packed to 56 bytes, multi-byte fields low byte first.
                                        response = getMessage5Bytes(msg5);
                                    }
                                    else
                                    {
                                        // Same construction as the message5 branch but without
                                        // delays, probe selection or audit; packed to 46 bytes.
                                        message4 msg4 = new message4();
                                        msg4.ProductID = new byte[4];
                                        msg4.ProductID[0] = Convert.ToByte('C');
                                        msg4.ProductID[1] = Convert.ToByte('T');
                                        msg4.ProductID[2] = 32;
                                        msg4.ProductID[3] = 1;
                                        msg4.TargetID = new byte[6];
                                        msg4.TargetID = msg1.SourceId;
                                        msg4.MessageType = 4;
                                        msg4.MessageNumber = msg1.MessageNumber;
                                        msg4.Status = msg1.Status;

                                        msg4.SourceIP = new byte[4];
                                        msg4.SourceIP[0] = Convert.ToByte(0);
                                        msg4.SourceIP[1] = Convert.ToByte(0);
                                        msg4.SourceIP[2] = Convert.ToByte(0);
                                        msg4.SourceIP[3] = Convert.ToByte(0);
                                        // Same bit rules as the message5 branch: a flag of '1'
                                        // sets its bit, anything else clears it.
                                        if (instrumentuprow[1].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 8192;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294959103;
                                        }

                                        if (instrumentuprow[4].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 16384;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294950911;
                                        }

                                        if (instrumentuprow[6].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 32768;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294934527;
                                        }

                                        if (instrumentuprow[8].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 65536;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294901759;
                                        }

                                        if (instrumentuprow[10].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 131072;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294836223;
                                        }

                                        if (instrumentuprow[12].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 2048;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294965247;
                                        }

                                        if (instrumentuprow[13].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 4096;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4294963199;
                                        }
                                        // Bit 19 cleared and bit 20 taken from resetalarm, as in
                                        // every reply.
                                        msg4.Status = msg4.Status & 4294443007;
                                        if (instrumentrow[1].ToString() == "1")
                                        {
                                            msg4.Status = msg4.Status | 1048576;
                                        }
                                        else
                                        {
                                            msg4.Status = msg4.Status & 4293918719;
                                        }

                                        DateTime reftime = new DateTime(1970, 1, 1, 00, 00, 00, 0);
                                        DateTime currentTime = DateTime.Now;
                                        TimeSpan reftimeticks = currentTime.Subtract(reftime);
                                        int timeticks = Convert.ToInt32(reftimeticks.TotalSeconds);
                                        msg4.TimeReference = timeticks;
                                        msg4.SensorName = new byte[12];
                                        int j = 0;
                                        string inname = instrumentuprow[0].ToString();
                                        foreach (char c in inname)
                                        {
                                            msg4.SensorName[j++] = Convert.ToByte(Convert.ToInt32(c));
                                        }
                                        // Pads the name to 12 bytes exactly as in the message5
                                        // branch.
                                        for (int i = instrumentuprow[0].ToString().Length + 1; i < 13; i++)
                                        {
                                            msg4.SensorName[j++] = Convert.ToByte(0);
                                        }
                                        msg4.SamplePeriod = Convert.ToUInt16(instrumentuprow[2]);
                                        msg4.TxRate = Convert.ToUInt16(instrumentuprow[3]);
                                        msg4.TempHighAlarm = Convert.ToInt16((Convert.ToDouble(instrumentuprow[5], CultureInfo.InvariantCulture) * 10));
                                        msg4.TempLowAlarm = Convert.ToInt16((Convert.ToDouble(instrumentuprow[7], CultureInfo.InvariantCulture) * 10));
                                        msg4.HumidHighAlarm = Convert.ToByte(instrumentuprow[9]);
                                        msg4.HumidLowAlarm = Convert.ToByte(instrumentuprow[11]);

                                        response = getMessage4Bytes(msg4);
                                    }
                                    // When closing is set no reply is sent and updated stays 1, so
                                    // the settings are offered again with the next type-1 message.
                                    if (!closing)
                                    {
                                        // senderr records only whether BeginSendTo threw; a
                                        // failure during the asynchronous send reaches OnSend
                                        // instead.
                                        bool senderr = false;
                                        try
                                        {
                                            // Sends to the address and port the datagram came
                                            // from; OnSend completes the operation.
                                            serverSocket.BeginSendTo(response, 0, response.Length, SocketFlags.None, epRemote, new AsyncCallback(this.OnSend), epRemote);
                                        }
                                        catch (Exception ex)
                                        {
                                            senderr = true;
                                            DateTime today = DateTime.Now;
                                            TextWriter txtwrs = new StreamWriter(Application.StartupPath + "\\debugsend_" + today.Day + "_" + today.Month + "_" + today.Year + "_" + today.Hour + "_" + today.Minute + ".txt", false, System.Text.Encoding.Default);
                                            txtwrs.WriteLine("RESPONSE ERROR:");
                                            txtwrs.Write(ex.Message);
                                            txtwrs.Close();
                                            txtwrs.Dispose();
                                        }
                                        // updated becomes 2 once the send was started; a later
                                        // type-2 message with updated 2 makes setAlarm set it to
                                        // 3, and saveReadings resets 3 to 0.
                                        if (!senderr)
                                        {
                                            OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("UPDATE sensors set updated = 2 where sensorid = @sensorid", globalclass.dbconn);
                                            try
                                            {
                                                bstrql.Parameters.AddWithValue("@sensorid", Convert.ToInt32(instrumentrow[16]));
                                                bstrql.ExecuteNonQuery();
                                            }
                                            catch { }
                                            bstrql.Dispose();
                                        }

                                    }

                                }
                                else
                                {
                                    // Plain acknowledgement: the logger's status with bit 19
                                    // cleared and bit 20 taken from resetalarm, plus the current
                                    // time reference.
                                    message3 msg3 = new message3();
                                    msg3.ProductID = new byte[4];
                                    msg3.ProductID[0] = Convert.ToByte('C');
                                    msg3.ProductID[1] = Convert.ToByte('T');
                                    msg3.ProductID[2] = 32;
                                    msg3.ProductID[3] = 1;
                                    msg3.TargetID = new byte[6];
                                    msg3.TargetID = msg1.SourceId;
                                    msg3.MessageType = 3;
                                    msg3.MessageNumber = msg1.MessageNumber;

                                    msg3.Status = msg1.Status;
                                    msg3.Status = msg3.Status & 4294443007;
                                    if (instrumentrow[1].ToString() == "1")
                                    {
                                        msg3.Status = msg3.Status | 1048576;
                                    }
                                    else
                                    {
                                        msg3.Status = msg3.Status & 4293918719;
                                    }

                                    msg3.SourceIP = new byte[4];
                                    msg3.SourceIP[0] = Convert.ToByte(0);
                                    msg3.SourceIP[1] = Convert.ToByte(0);
                                    msg3.SourceIP[2] = Convert.ToByte(0);
                                    msg3.SourceIP[3] = Convert.ToByte(0);

                                    DateTime reftime = new DateTime(1970, 1, 1, 00, 00, 00, 0);
                                    DateTime currentTime = DateTime.Now;
                                    TimeSpan reftimeticks = currentTime.Subtract(reftime);
                                    int timeticks = Convert.ToInt32(reftimeticks.TotalSeconds);
                                    msg3.TimeReference = timeticks;
                                    byte[] response1 = getMessage3Bytes(msg3);
                                    if (!closing)
                                    {
                                        try
                                        {
                                            // A failure to start the send is only logged; the data
                                            // is still saved below.
                                            serverSocket.BeginSendTo(response1, 0, response1.Length, SocketFlags.None, epRemote, new AsyncCallback(this.OnSend), epRemote);
                                        }
                                        catch (Exception ex)
                                        {
                                            DateTime today = DateTime.Now;
                                            TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debugsend_" + today.Day + "_" + today.Month + "_" + today.Year + "_" + today.Hour + "_" + today.Minute + ".txt", false, System.Text.Encoding.Default);
                                            txtwr.WriteLine("RESPONSE ERROR:");
                                            txtwr.Write(ex.Message);
                                            txtwr.Close();
                                            txtwr.Dispose();
                                        }
                                    }
                                }
                            }
                            else //if test packet
                            {
                                // Test packets get an acknowledgement with both bit 19 and bit 20
                                // cleared, independent of the database.
                                message3 msg3 = new message3();
                                msg3.ProductID = new byte[4];
                                msg3.ProductID[0] = Convert.ToByte('C');
                                msg3.ProductID[1] = Convert.ToByte('T');
                                msg3.ProductID[2] = 32;
                                msg3.ProductID[3] = 1;
                                msg3.TargetID = new byte[6];
                                msg3.TargetID = msg1.SourceId;
                                msg3.MessageType = 3;
                                msg3.MessageNumber = msg1.MessageNumber;

                                msg3.Status = msg1.Status;
                                msg3.Status = msg3.Status & 4294443007;
                                msg3.Status = msg3.Status & 4293918719;

                                msg3.SourceIP = new byte[4];
                                msg3.SourceIP[0] = Convert.ToByte(0);
                                msg3.SourceIP[1] = Convert.ToByte(0);
                                msg3.SourceIP[2] = Convert.ToByte(0);
                                msg3.SourceIP[3] = Convert.ToByte(0);

                                DateTime reftime = new DateTime(1970, 1, 1, 00, 00, 00, 0);
                                DateTime currentTime = DateTime.Now;
                                TimeSpan reftimeticks = currentTime.Subtract(reftime);
                                int timeticks = Convert.ToInt32(reftimeticks.TotalSeconds);
                                msg3.TimeReference = timeticks;
                                byte[] response1 = getMessage3Bytes(msg3);
                                if (!closing)
                                {
                                    try
                                    {
                                        serverSocket.BeginSendTo(response1, 0, response1.Length, SocketFlags.None, epRemote, new AsyncCallback(this.OnSend), epRemote);
                                    }
                                    catch (Exception ex)
                                    {
                                        DateTime today = DateTime.Now;
                                        TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debugsend_" + today.Day + "_" + today.Month + "_" + today.Year + "_" + today.Hour + "_" + today.Minute + ".txt", false, System.Text.Encoding.Default);
                                        txtwr.WriteLine("RESPONSE ERROR:");
                                        txtwr.Write(ex.Message);
                                        txtwr.Close();
                                        txtwr.Dispose();
                                    }
                                }
                            }
                            // Only accepted sensor packets are saved; a sample count of zero
                            // stores battery, probe and error state only.
                            if (checkmac == 2)
                            {
                                if (msg1.NoOfSamples > 0)
                                {
                                    saveReadings(msg1, readings, false);
                                }
                                else
                                {
                                    saveBattery(msg1);
                                }
                            }
                        }
                        else // assume message 2
                        {

                            // Type-2 path: only the 44-byte header is copied, and
                            // fromMessage2Bytes reads its first 26 bytes.
                            msg2 = new message2();
                            byte[] headerArr = new byte[44];
                            Array.Copy(this.receivedBytes, 0, headerArr, 0, 44);
                            msg2 = fromMessage2Bytes(headerArr);

                            byte[] data = new byte[1400];
                            receivedBytes = data;
                            if (!closing)
                            {
                                // Re-armed once without retries; a throw here goes to the outer
                                // catch and timer2 rebuilds the socket.
                                serverSocket.BeginReceiveFrom(this.receivedBytes, 0, this.receivedBytes.Length, SocketFlags.None, ref epSender, new AsyncCallback(this.OnReceive), epSender);
                            }

                            // setalarm decides only whether an acknowledgement is sent; setAlarm
                            // itself runs either way.
                            bool setalarm = true;

                            // With updated equal to 2 no acknowledgement is returned for this
                            // message, and setAlarm moves updated to 3.
                            if (instrumentrow[0].ToString() == "2")
                            {
                                setalarm = false;

                            }

                            // Stores alarm, probe and reading state and clears the sensor's busy
                            // flag.
                            setAlarm(msg2, instrumentrow);

                            if (setalarm == true)
                            {
                                String ipend2 = ((System.Net.IPEndPoint)epRemote).Address.ToString();
                                string[] split2 = ipend2.Split('.');
                                message3 msg3 = new message3();
                                msg3.ProductID = new byte[4];
                                msg3.ProductID[0] = Convert.ToByte('C');
                                msg3.ProductID[1] = Convert.ToByte('T');
                                msg3.ProductID[2] = 32;
                                msg3.ProductID[3] = 1;
                                msg3.TargetID = new byte[6];
                                msg3.TargetID = msg2.SourceId;
                                msg3.MessageType = 3;
                                msg3.MessageNumber = msg2.MessageNumber;

                                // The acknowledgement echoes the type-2 status with the same bit
                                // 19 and bit 20 handling as the type-1 replies.
                                msg3.Status = msg2.Status;
                                msg3.Status = msg3.Status & 4294443007;
                                if (instrumentrow[1].ToString() == "1")
                                {
                                    msg3.Status = msg3.Status | 1048576;
                                }
                                else
                                {
                                    msg3.Status = msg3.Status & 4293918719;
                                }

                                msg3.SourceIP = new byte[4];
                                msg3.SourceIP[0] = Convert.ToByte(0);
                                msg3.SourceIP[1] = Convert.ToByte(0);
                                msg3.SourceIP[2] = Convert.ToByte(0);
                                msg3.SourceIP[3] = Convert.ToByte(0);

                                DateTime reftime = new DateTime(1970, 1, 1, 00, 00, 00, 0);
                                DateTime currentTime = DateTime.Now;
                                TimeSpan reftimeticks = currentTime.Subtract(reftime);
                                int timeticks = Convert.ToInt32(reftimeticks.TotalSeconds);
                                msg3.TimeReference = timeticks;
                                byte[] response1 = getMessage3Bytes(msg3);
                                if (!closing)
                                {
                                    try
                                    {
                                        serverSocket.BeginSendTo(response1, 0, response1.Length, SocketFlags.None, epRemote, new AsyncCallback(this.OnSend), epRemote);
                                    }
                                    catch (Exception ex)
                                    {
                                        DateTime today = DateTime.Now;
                                        TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debugsend_" + today.Day + "_" + today.Month + "_" + today.Year + "_" + today.Hour + "_" + today.Minute + ".txt", false, System.Text.Encoding.Default);
                                        txtwr.WriteLine("RESPONSE ERROR:");
                                        txtwr.Write(ex.Message);
                                        txtwr.Close();
                                        txtwr.Dispose();
                                    }
                                }
                            }
                        }

                    }
                    else
                    {

                        // Unknown, busy or failed senders get no reply; the receive is simply
                        // re-armed with a fresh buffer.
                        byte[] data = new byte[1400];
                        receivedBytes = data;
                        if (!closing)
                        {
                            try
                            {
                                serverSocket.BeginReceiveFrom(this.receivedBytes, 0, this.receivedBytes.Length, SocketFlags.None, ref epSender, new AsyncCallback(this.OnReceive), epSender);
                            }
                            catch
                            { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is logged to a debug file named by the current minute,
                    // overwritten if it exists, and handed to timer2, which rebuilds the socket on
                    // its next tick.
                    DateTime modex = DateTime.Now;
                    TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debug_" + modex.Day + "_" + modex.Month + "_" + modex.Year + "_" + modex.Hour + "_" + modex.Minute + ".txt", false, System.Text.Encoding.Default);
                    txtwr.WriteLine("RECEIVE ERROR:");
                    txtwr.Write(ex.Message);
                    txtwr.Close();
                    txtwr.Dispose();
                    // restartlisten is checked by timer2_Tick once it is enabled, every second.
                    globalclass.restartlisten = true;
                    timer2.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Completes an asynchronous send; a failure is logged and triggers the same socket rebuild
        /// through timer2 as a receive failure.
        /// </summary>
        public void OnSend(IAsyncResult ar)
        {
            try
            {
                serverSocket.EndSend(ar);
            }

            catch (Exception ex)
            {
                DateTime modex = DateTime.Now;
                TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debug_" + modex.Day + "_" + modex.Month + "_" + modex.Year + "_" + modex.Hour + "_" + modex.Minute + ".txt", false, System.Text.Encoding.Default);
                txtwr.WriteLine("SEND ERROR:");
                txtwr.Write(ex.Message);
                txtwr.Close();
                txtwr.Dispose();
                globalclass.restartlisten = true;
                timer2.Enabled = true;
            }
        }

        /// <summary>
        /// Classifies a datagram by the sender ID at bytes 4–9: returns 1 once for
        /// globalclass.testmacaddress, 2 for a known sensor that was not busy (and marks it busy),
        /// and 0 for unknown or busy sensors or any exception. When globalclass.recreateData is set
        /// it first rebuilds loggers through getSensors and, if that fails, schedules shutdown and
        /// returns 0.
        /// </summary>
        public int checkMac(byte[] dataBytes)
        {
            int res = 0;
            try
            {
                string mac;
                // Formats the six bytes as hex pairs joined by '-'; the comparisons replace '-'
                // with '.' to match the stored format.
                mac = BitConverter.ToString(dataBytes, 4, 6);
                if (globalclass.testmacaddress != "" && globalclass.testmacaddress != null && mac.Replace('-', '.') == globalclass.testmacaddress)
                {
                    // The test MAC is cleared on first match, so only one datagram is treated as a
                    // test.
                    globalclass.testmacaddress = "";
                    return 1;
                }
                if (globalclass.recreateData)
                {
                    // The rebuild runs on the callback thread before the lookup, so the lookup
                    // below sees the new table.
                    if (!getSensors())
                    {
                        DateTime modex = DateTime.Now;
                        TextWriter txtwr = new StreamWriter(Application.StartupPath + "\\debug_" + modex.Day + "_" + modex.Month + "_" + modex.Year + "_" + modex.Hour + "_" + modex.Minute + ".txt", false, System.Text.Encoding.Default);
                        txtwr.WriteLine("LOAD ERROR:");
                        txtwr.Write("Error retrieving sensor data");
                        txtwr.Close();
                        txtwr.Dispose();
                        try
                        {
                            serverSocket.Close();
                        }
                        catch
                        {

                        }
                        globalclass.recreateData = false;
                        restartUDP = true;
                        timer1.Enabled = true;
                        closing = true;
                        return 0;
                    }
                }
                // The view over loggers includes added and modified rows, so every cached sensor
                // is searched.
                DataView dv = new DataView(loggers);
                dv.RowStateFilter = DataViewRowState.CurrentRows;
                for (int j = 0; j < dv.Count; j++)
                {
                    if (dv[j][0].ToString() == mac.ToString().Replace('-', '.'))
                    {
                        // A busy sensor is still being handled by an earlier callback, so this
                        // datagram is rejected; setAlarm, saveBattery or saveReadings clear the
                        // flag.
                        if (Convert.ToInt32(dv[j][7]) == 1)
                        {
                            res = 0;
                            break;
                        }
                        // The flag is set on the underlying row, so later callbacks see it through
                        // their own views.
                        DataRow dr1 = dv[j].Row;
                        dr1.BeginEdit();
                        dr1[7] = 1;
                        dr1.EndEdit();

                        res = 2;
                        break;
                    }
                }
                dv.Dispose();
            }
            catch
            {

            }
            return res;
        }
        /// <summary>
        /// Celsius to Fahrenheit rounded to one decimal, e.g. 21.5 gives 70.7; the second Round
        /// leaves the value unchanged.
        /// </summary>
        public static double ctof(double c)
        {
            double f = (((1.8 * c) + 32));
            double f1 = Math.Round(f, 1);
            return Math.Round(f1,1);
        }
        /// <summary>
        /// Rounds a number string to a whole or half using the part after the point read as an
        /// integer: 3 to 7 gives .5, above 7 moves one away from zero, below 3 is dropped. E.g.
        /// '23.4' gives '23.5', '23.8' gives '24', '-5.9' gives '-6' and '23.2' gives '23'; a
        /// string without a separator is returned unchanged.
        /// </summary>
        public string roundit(string valin)
        {
            // The test accepts a comma but Split only breaks on '.', so the callers replace ','
            // with '.' before calling.
            if (valin.Replace(",", ".").IndexOf('.') > -1)
            {
                string[] split1 = valin.Split('.');
                if (Convert.ToInt32(split1[1]) >= 3 && Convert.ToInt32(split1[1]) <= 7)
                {
                    split1[1] = "5";
                    return split1[0] + "." + split1[1];
                }

                else if (Convert.ToInt32(split1[1]) > 7)
                {
                    split1[0] = (Convert.ToInt32(split1[0]) + (split1[0].StartsWith("-") ? -1 : 1)).ToString();
                    return split1[0];
                }
                else
                {
                    return split1[0];
                }
            }
            return valin;
        }

        /// <summary>
        /// Handles a type-2 message: writes alarmon, noprobe and resetalarm = 0 for the sensor,
        /// decodes the current reading from header.Data into temperature, humidity and an error
        /// code, stores them unless the raw temperature is 32767, then clears the cached busy flag
        /// and decrements packetsProc. When sensorInfoRow's updated value is '2' the first update
        /// also sets updated to 3.
        /// </summary>
        public void setAlarm(message2 header, DataRow sensorInfoRow)
        {


            // The cached row is found by comparing maccode with SourceId as dotted hex pairs;
            // sensorid stays empty if no row matches.
            DataView dv = new DataView(loggers);
            dv.RowStateFilter = DataViewRowState.CurrentRows;
            string sensorid = "";
            DataRow dr1 = null;
            // The first update always writes errorcode 0; the decoded code is written only by the
            // later update.
            byte errors = 0;
            for (int j = 0; j < dv.Count; j++)
            {
                if (dv[j][0].ToString() == BitConverter.ToString(header.SourceId, 0, 6).ToString().Replace("-", "."))
                {
                    sensorid = dv[j][1].ToString();
                    dr1 = dv[j].Row;
                    break;
                }
            }
            errors = 0;

            bool allarms = false;
            // Any of status bits 7 to 10 sets alarmon.
            if (((header.Status >> 7) & 1) == 1 || ((header.Status >> 8) & 1) == 1 || ((header.Status >> 9) & 1) == 1 || ((header.Status >> 10) & 1) == 1)
            {
                allarms = true;
            }

            bool proberr = false;
            // Status bit 1 clear sets noprobe.
            if (((header.Status >> 1) & 1) == 0)
            {
                proberr = true;
            }

            // updated '2' marks a settings reply already sent; this message moves it to 3 so that
            // saveReadings can reset it.
            if (sensorInfoRow[0].ToString() == "2")
            {
                OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("UPDATE sensors set alarmon = @alarmon, resetalarm = 0, noprobe = @noprobe, updated = 3, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                try
                {
                    bstrql.Parameters.AddWithValue("@alarmon", allarms);
                    bstrql.Parameters.AddWithValue("@noprobe", proberr);
                    bstrql.Parameters.AddWithValue("@errorcode", errors);
                    // With no cached row sensorid is empty, Convert.ToInt32 throws inside the try,
                    // and the update is skipped.
                    bstrql.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    bstrql.ExecuteNonQuery();
                }
                catch { }
                bstrql.Dispose();
            }
            else
            {
                OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("UPDATE sensors set alarmon = @alarmon, resetalarm = 0, noprobe = @noprobe, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                try
                {
                    bstrql.Parameters.AddWithValue("@alarmon", allarms);
                    bstrql.Parameters.AddWithValue("@noprobe", proberr);
                    bstrql.Parameters.AddWithValue("@errorcode", errors);
                    bstrql.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    bstrql.ExecuteNonQuery();
                }
                catch { }
                bstrql.Dispose();
            }

            float lastreaddatasaveTemp = 0;
            double lastreaddatasaveTemp2 = 0;
            Int16 lastreaddatasaveTemp3 = 0;
            bool error = false;
            // Scaling by product: (2,1) tenths with no humidity; (8,1), (7,1) and (6,1)
            // hundredths, with humidity in tenths at bytes 2–3 only for (8,1); every other product
            // tenths with whole-percent humidity in byte 2. E.g. raw 2150 is 21.5 for (6,1) but
            // 215.0 for (2,1).
            if (header.ProductID[2] == 2 && header.ProductID[3] == 1)
            {
                try
                {
                    lastreaddatasaveTemp3 = BitConverter.ToInt16(header.Data, 0);
                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 10;
                }
                catch
                {
                    error = true;
                }
            }
            else if ((header.ProductID[2] == 8 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 6 && header.ProductID[3] == 1))
            {
                try
                {
                    lastreaddatasaveTemp3 = BitConverter.ToInt16(header.Data, 0);
                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 100;
                    if (header.ProductID[2] == 8 && header.ProductID[3] == 1)
                    {
                        Int16 getlh = BitConverter.ToInt16(header.Data, 2);
                        lastreaddatasaveTemp = Convert.ToSingle(getlh, CultureInfo.InvariantCulture) / 10;
                    }
                }
                catch
                {
                    error = true;
                }
            }
            else
            {
                try
                {
                    lastreaddatasaveTemp3 = BitConverter.ToInt16(header.Data, 0);
                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 10;
                    // Byte 2 holds humidity as a whole percent for the default product group.
                    lastreaddatasaveTemp = header.Data[2];
                }
                catch
                {
                    error = true;
                }
            }
            bool saveReading = true;
            // error is set only if decoding threw; the stored errorcode then decides: 0 becomes 3
            // for products (2,1), (7,1) and (3,1) and 2 for others, any other value becomes 4.
            if (error)
            {
                OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("SELECT errorcode from sensors where sensorid = @sensorid", globalclass.dbconn);
                try
                {
                    bstrql.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    errors = Convert.ToByte(bstrql.ExecuteScalar());
                }
                catch
                { }
                bstrql.Dispose();
                if (errors == 0)
                {
                    if ((header.ProductID[2] == 2 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 3 && header.ProductID[3] == 1))
                    {
                        errors = 3;
                    }
                    else
                    {
                        errors = 2;
                    }
                }
                else
                {
                    errors = 4;
                }
            }
            else
            {
                // 32767 means nothing is saved; -32768, -32740 and -32750 map to codes 1, 2 and 3,
                // other values below -30000 to 10, everything else keeps 0. The scaled value is
                // stored even with an error code, e.g. -32740 becomes -3274 for a tenths product.
                if (lastreaddatasaveTemp3 != Convert.ToInt16(32767))
                {
                    if (lastreaddatasaveTemp3 == Convert.ToInt16(-32768))
                    {
                        errors = 1;
                    }
                    else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32740))
                    {
                        errors = 2;
                    }
                    else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32750))
                    {
                        errors = 3;
                    }
                    else if (lastreaddatasaveTemp3 < -30000)
                    {
                        errors = 10;
                    }
                }
                else
                {
                    // 32767 leaves temperature, humidity and errorcode unchanged in the database.
                    saveReading = false;
                }
            }

            if (saveReading)
            {
                OleDbCommand bstrq2 = new System.Data.OleDb.OleDbCommand("UPDATE sensors set temperature = @temperature, humidity = @humidity, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                bstrq2.Parameters.AddWithValue("@temperature", Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture));
                bstrq2.Parameters.AddWithValue("@humidity", Convert.ToSingle(lastreaddatasaveTemp, CultureInfo.InvariantCulture));
                bstrq2.Parameters.AddWithValue("@errorcode", Convert.ToSingle(errors, CultureInfo.InvariantCulture));
                try
                {
                    bstrq2.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    bstrq2.ExecuteNonQuery();
                }
                catch { }
            }
            // Clears busy so checkMac accepts this sensor's next datagram, stamps maxrecdate with
            // now and sets inerror from the code.
            dr1.BeginEdit();
            dr1[7] = 0;
            dr1[5] = DateTime.Now;
            
            if (errors > 0)
            {
                dr1[8] = 1;
            }
            else
            {
                dr1[8] = 0;
            }
            dr1.EndEdit();
            
            dv.Dispose();

            // Balances the increment made in OnReceive for accepted packets.
            packetsProc = Convert.ToInt16(packetsProc - 1);


        }

        /// <summary>
        /// Handles a type-1 message with no samples: maps the battery step in status bits 3–6 to a
        /// value, derives probe and error state, updates battery, noprobe and errorcode in the
        /// database, then clears the cached busy flag and decrements packetsProc. When the sender
        /// is not in loggers nothing happens, including the decrement.
        /// </summary>
        public void saveBattery(message1 header)
        {
            DataView dv = new DataView(loggers);
            dv.RowStateFilter = DataViewRowState.CurrentRows;
            string sensorid = "";
            DataRow dr1 = null;
            byte errors = 0;
            for (int j = 0; j < dv.Count; j++)
            {
                if (dv[j][0].ToString() == BitConverter.ToString(header.SourceId, 0, 6).ToString().Replace("-", "."))
                {
                    dr1 = dv[j].Row;
                    sensorid = dv[j][1].ToString();
                    break;
                }
            }
            if (sensorid != "")
            {
                errors = 0;
                // Steps 0 to 13 map to ten times the step, e.g. 7 gives 70 and 13 gives 130; steps
                // 14 and 15 give 100.
                long bat = (header.Status >> 3) & 15;
                if (bat < 11)
                {
                    bat = bat * 10;
                }
                else if (bat == 11)
                {
                    bat = 110;
                }
                else if (bat == 12)
                {
                    bat = 120;
                }
                else if (bat == 13)
                {
                    bat = 130;
                }
                else
                {
                    bat = 100;
                }

                bool proberr = false;
                // A probe error (bit 1 clear) sets code 3 for products (2,1), (7,1) and (3,1) and
                // 2 for others.
                if (((header.Status >> 1) & 1) == 0)
                {
                    proberr = true;
                    if ((header.ProductID[2] == 2 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 3 && header.ProductID[3] == 1))
                    {
                        errors = 3;
                    }
                    else
                    {
                        errors = 2;
                    }
                }
                else
                {
                    // Without a probe error any stored non-zero code collapses to 4 and zero stays
                    // 0; a failed query leaves 0.
                    OleDbCommand bstrqll = new System.Data.OleDb.OleDbCommand("SELECT errorcode from sensors where sensorid = @sensorid", globalclass.dbconn);
                    bstrqll.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    try
                    {
                        errors = Convert.ToByte(bstrqll.ExecuteScalar());
                    }
                    catch { }
                    bstrqll.Dispose();
                    if (errors != 0)
                    {
                        errors = 4;
                    }
                }

                OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("UPDATE sensors set battery = @battery, noprobe = @noprobe, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                bstrql.Parameters.AddWithValue("@battery", Convert.ToInt32(bat));
                bstrql.Parameters.AddWithValue("@noprobe", proberr);
                bstrql.Parameters.AddWithValue("@errorcode", errors);
                bstrql.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                try
                {
                    bstrql.ExecuteNonQuery();
                }
                catch { }
                bstrql.Dispose();

                // Clears busy, stamps maxrecdate with now and sets inerror from the error code.
                dr1.BeginEdit();
                dr1[7] = 0;
                dr1[5] = DateTime.Now;
                if (errors > 0)
                {
                    dr1[8] = 1;
                }
                else
                {
                    dr1[8] = 0;
                }
                dr1.EndEdit();

                dv.Dispose();

                packetsProc = Convert.ToInt16(packetsProc - 1);


            }
        }

        /// <summary>
        /// Stores a batch of samples from a type-1 message. It finds the sensor in loggers,
        /// regenerates its CSV when the batch number is 0 or not above the cached maxsamplestart,
        /// updates status columns, appends one line per sample to sensor&lt;id&gt;.wdf (and to a
        /// backup file when globalclass.datacopypath is set), then writes the last reading, dates,
        /// sample start and error code to the database and the cached row. Each exit decrements
        /// packetsProc once.
        /// </summary>
        public void saveReadings(message1 header, byte[] readings,bool overrideit)
        {
            Int16 lastreaddatasaveTemp3 = 0;
            float lastreaddatasaveTemp = 0;
            double lastreaddatasaveTemp2 = 0;
            // dtend is the receive time written as the fifth field of every line and as
            // maxrecdate; dtstart is recomputed below as the time of the first sample.
            DateTime dtstart = DateTime.Now;
            DateTime dtend = DateTime.Now;
            byte brownout = 0;
            byte errors = 0;
            byte errorsCheck = 0;
            DataView dv = new DataView(loggers);
            dv.RowStateFilter = DataViewRowState.CurrentRows;
            string sensorid = "";
            DataRow dr1 = null;
            // Lookup by sender ID as in setAlarm; an unknown sender skips everything up to the
            // final decrement.
            for (int j = 0; j < dv.Count; j++)
            {
                if (dv[j][0].ToString() == BitConverter.ToString(header.SourceId, 0, 6).ToString().Replace("-", "."))
                {
                    dr1 = dv[j].Row;
                    sensorid = dv[j][1].ToString();
                    break;
                }
            }


            if (sensorid != "")
            {
                // Sample start 0 triggers a rebuild of the sensor's CSV through
                // globalclass.createCSV, up to 10 attempts about one timer3 interval apart.
                if (header.SampleStartNumber == 0)
                {
                    int rowtries = 0;
                    bool created = false;
                    while (true)
                    {
                        rowtries++;
                        if (globalclass.createCSV(Convert.ToInt32(sensorid), false, true, false))
                        {
                            // The row is looked up again in a new view and marked busy, so the row
                            // used afterwards comes from loggers as it stands after the rebuild.
                            dv = new DataView(loggers);
                            dv.RowStateFilter = DataViewRowState.CurrentRows;
                            for (int j = 0; j < dv.Count; j++)
                            {
                                if (dv[j][0].ToString() == BitConverter.ToString(header.SourceId, 0, 6).ToString().Replace("-", "."))
                                {
                                    //reload instrument
                                    dr1 = dv[j].Row;
                                    dr1.BeginEdit();
                                    dr1[7] = 1;
                                    dr1.EndEdit();
                                    sensorid = dv[j][1].ToString();
                                    break;
                                }
                            }
                            // After a rebuild the pending sensorsup settings are copied into
                            // sensors with updated reset to 0, then the sensor's rows in
                            // oldsensors are deleted.
                            OleDbCommand bstrqlss = new System.Data.OleDb.OleDbCommand("UPDATE sensorsup INNER JOIN sensors ON sensorsup.sensorid = sensors.sensorid SET " +
                            "sensors.tempunit = sensorsup.tempunit, " +
                            "sensors.sensorname = sensorsup.sensorname, " +
                            "sensors.nosamples = sensorsup.nosamples, " +
                            "sensors.tempalarmhold = sensorsup.tempalarmhold, " +
                            "sensors.humidalarmhold = sensorsup.humidalarmhold, " +
                            "sensors.updated = 0, " +
                            "sensors.humidminalarm = sensorsup.humidminalarm, " +
                            "sensors.tempminalarm = sensorsup.tempminalarm, " +
                            "sensors.humidmaxalarm = sensorsup.humidmaxalarm, " +
                            "sensors.tempmaxalarm = sensorsup.tempmaxalarm, " +
                            "sensors.sampleperiod = sensorsup.sampleperiod, " +
                            "sensors.humidmax = sensorsup.humidmax, " +
                            "sensors.humidmin = sensorsup.humidmin, " +
                            "sensors.tempmax = sensorsup.tempmax, " +
                            "sensors.tempmin = sensorsup.tempmin " +
                            "where sensorsup.sensorid = @sensorid", globalclass.dbconn);
                            try
                            {
                                bstrqlss.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                                bstrqlss.ExecuteNonQuery();
                            }
                            catch { }
                            bstrqlss.Dispose();
                            bstrqlss = new System.Data.OleDb.OleDbCommand("DELETE from oldsensors where sensorid = @sensorid", globalclass.dbconn);
                            try
                            {
                                bstrqlss.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                                bstrqlss.ExecuteNonQuery();
                            }
                            catch { }
                            bstrqlss.Dispose();

                            created = true;
                            break;
                        }
                        else
                        {
                            if (rowtries >= 10)
                            {
                                break;
                            }
                            else
                            {
                                // Clears gobuild, enables timer3 and pumps messages until
                                // timer3_Tick sets gobuild again, then retries.
                                gobuild = false;
                                timer3.Enabled = true;
                                do
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                } while (!gobuild);
                                timer3.Enabled = false;
                                continue;
                            }
                        }
                    }
                    // If every rebuild attempt failed, the samples go to a debug_data file named
                    // by the current minute, and processing then continues with the normal path
                    // below.
                    if (!created)
                    {
                        if (header.TimeOfSample == 0)
                        {
                            // Without a sample time the first sample is placed samplePeriod ×
                            // NoOfSamples seconds before now, e.g. 10 samples at 60 s start 600 s
                            // ago.
                            dtstart = dtstart.AddSeconds(-(header.samplePeriod * header.NoOfSamples));
                        }
                        else
                        {
                            dtstart = new DateTime(1970, 1, 1, 0, 0, 0);
                            dtstart = dtstart.AddSeconds(header.TimeOfSample);
                        }
                        // A start before checkdate is replaced by the same back-counted time.
                        if (dtstart < checkdate)
                        {
                            DateTime dtstart2 = DateTime.Now;
                            dtstart = dtstart2.AddSeconds(-(header.NoOfSamples * header.samplePeriod));

                        }

                        DateTime modex = DateTime.Now;
                        TextWriter txtwrdata = new StreamWriter(Application.StartupPath + "\\debug_data_" + modex.Day + "_" + modex.Month + "_" + modex.Year + "_" + modex.Hour + "_" + modex.Minute + ".txt", false, System.Text.Encoding.Default);
                        txtwrdata.WriteLine("DATA ERROR:");

                        // The debug lines use the same five-field format and scalings as the main
                        // write below; this group skips values of -3000 degrees or less.
                        if (header.ProductID[2] == 2 && header.ProductID[3] == 1 || (header.ProductID[2] == 4 && header.ProductID[3] == 1 || (header.ProductID[2] == 3 && header.ProductID[3] == 1)))
                        {
                            for (int i = 0; i < readings.Length; i += 2)
                            {
                                try
                                {
                                    string dataline = "";
                                    lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                                    lastreaddatasaveTemp = 0;
                                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 10;
                                    if (lastreaddatasaveTemp2 > -3000)
                                    {
                                        dataline = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                        txtwrdata.WriteLine(dataline);

                                    }
                                }
                                catch { }
                                // Timestamps advance by samplePeriod per sample, also for skipped
                                // values.
                                dtstart = dtstart.AddSeconds(header.samplePeriod);
                            }
                        }
                        else if (header.ProductID[2] == 8 && header.ProductID[3] == 1)
                        {
                            for (int i = 0; i < readings.Length; i += 4)
                            {
                                try
                                {
                                    string dataline = "";
                                    lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                                    Int16 getlh = BitConverter.ToInt16(readings, i + 2);
                                    lastreaddatasaveTemp = Convert.ToSingle(getlh, CultureInfo.InvariantCulture) / 10;
                                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 100;
                                    dataline = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                    txtwrdata.WriteLine(dataline);

                                }
                                catch { }
                                dtstart = dtstart.AddSeconds(header.samplePeriod);
                            }
                        }
                        else if (header.ProductID[2] == 7 && header.ProductID[3] == 1 || (header.ProductID[2] == 6 && header.ProductID[3] == 1))
                        {
                            for (int i = 0; i < readings.Length; i += 2)
                            {
                                try
                                {
                                    string dataline = "";
                                    lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                                    lastreaddatasaveTemp = 0;
                                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 100;
                                    dataline = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                    txtwrdata.WriteLine(dataline);

                                }
                                catch { }
                                dtstart = dtstart.AddSeconds(header.samplePeriod);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < readings.Length; i += 4)
                            {
                                try
                                {
                                    string dataline = "";
                                    lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                                    lastreaddatasaveTemp = Convert.ToInt16(readings[i + 2]);
                                    lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 10;
                                    dataline = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                    txtwrdata.WriteLine(dataline);

                                }
                                catch { }
                                dtstart = dtstart.AddSeconds(header.samplePeriod);
                            }
                        }
                        txtwrdata.Close();
                        txtwrdata.Dispose();
                        try
                        {
                            // Clears the busy flag set by checkMac after the debug write.
                            dr1.BeginEdit();
                            dr1[7] = 0;
                            dr1.EndEdit();
                        }
                        catch { }
                    }
                }
                // maxsamplestart holds the last stored batch number; a batch whose number is not
                // greater first rebuilds the file from that number through rebuildFile, falling
                // back to a full createCSV.
                if (dr1[6] != System.DBNull.Value)
                {
                    if (header.SampleStartNumber <= Convert.ToUInt32(dr1[6]))
                    {
                        // When both fail the method stops: busy is cleared, packetsProc
                        // decremented, and timer1 shuts the listener down with restartUDP set.
                        if (!globalclass.rebuildFile(Convert.ToInt32(sensorid), header.SampleStartNumber) && !globalclass.createCSV(Convert.ToInt32(sensorid), false, true, false))
                        {
                            try
                            {
                                dr1.BeginEdit();
                                dr1[7] = 0;
                                dr1.EndEdit();
                            }
                            catch { }
                            packetsProc = Convert.ToInt16(packetsProc - 1);
                            closing = true;
                            restartUDP = true;
                            timer1.Enabled = true;
                            return;
                        }
                        // As after the first rebuild, the row is fetched again from loggers and
                        // marked busy.
                        dv = new DataView(loggers);
                        dv.RowStateFilter = DataViewRowState.CurrentRows;
                        for (int j = 0; j < dv.Count; j++)
                        {
                            if (dv[j][0].ToString() == BitConverter.ToString(header.SourceId, 0, 6).ToString().Replace("-", "."))
                            {
                                //reload instrument
                                dr1 = dv[j].Row;
                                dr1.BeginEdit();
                                dr1[7] = 1;
                                dr1.EndEdit();
                                sensorid = dv[j][1].ToString();
                                break;
                            }
                        }
                    }
                }

                errorsCheck = 0;
                // errorsCheck is the code stored before this batch; it decides below whether a new
                // error is reported as 4.
                OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("SELECT errorcode from sensors where sensorid = @sensorid", globalclass.dbconn);
                try
                {
                    bstrql.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    errorsCheck = Convert.ToByte(bstrql.ExecuteScalar());
                }
                catch { }
                bstrql.Dispose();

                // Same battery mapping as saveBattery: ten times the step up to 13, 100 for steps
                // 14 and 15.
                long bat = (header.Status >> 3) & 15;
                if (bat < 11)
                {
                    bat = bat * 10;
                }
                else if (bat == 11)
                {
                    bat = 110;
                }
                else if (bat == 12)
                {
                    bat = 120;
                }
                else if (bat == 13)
                {
                    bat = 130;
                }
                else
                {
                    bat = 100;
                }

                string sync = "0";
                // Status bit 18 is stored as insync -1, otherwise 0; OnReceive withholds the
                // settings reply while this bit is set.
                if (((header.Status >> 18) & 1) == 1)
                {
                    sync = "-1";
                }

                bool allarms = false;
                bool proberr = false;


                if (((header.Status >> 1) & 1) == 0)
                {
                    proberr = true;
                }
                if (((header.Status >> 7) & 1) == 1 || ((header.Status >> 8) & 1) == 1 || ((header.Status >> 9) & 1) == 1 || ((header.Status >> 10) & 1) == 1)
                {
                    allarms = true;
                }

                // updated 3, set by setAlarm after a settings reply, is reset to 0 once a reading
                // batch arrives.
                OleDbCommand bstrql2 = new System.Data.OleDb.OleDbCommand("UPDATE sensors set updated = 0 where sensorid = @sensorid and updated = 3", globalclass.dbconn);
                try
                {
                    bstrql2.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    bstrql2.ExecuteNonQuery();
                }
                catch { }
                OleDbCommand bstrqlup = new System.Data.OleDb.OleDbCommand("UPDATE sensors set rssi = @rssi, battery = @battery, insync = @insync, resetalarm = 0, alarmon = @alarmon, noprobe = @noprobe where sensorid = @sensorid", globalclass.dbconn);
                try
                {
                    // RSSI byte times 10, e.g. 45 becomes 450.
                    bstrqlup.Parameters.AddWithValue("@rssi", Convert.ToInt32(header.RSSI * 10));
                    bstrqlup.Parameters.AddWithValue("@battery", Convert.ToInt32(bat));
                    bstrqlup.Parameters.AddWithValue("@insync", Convert.ToInt32(sync));
                    bstrqlup.Parameters.AddWithValue("@alarmon", allarms);
                    bstrqlup.Parameters.AddWithValue("@noprobe", proberr);
                    bstrqlup.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    bstrqlup.ExecuteNonQuery();
                }
                catch { }

                //readings logic

                if (header.TimeOfSample == 0)
                {
                    // Same start-time rules as above: back from dtstart by the batch length when
                    // TimeOfSample is 0, otherwise the epoch plus TimeOfSample, and back from now
                    // when the result is before checkdate.
                    dtstart = dtstart.AddSeconds(-(header.samplePeriod * header.NoOfSamples));
                }
                else
                {
                    dtstart = new DateTime(1970, 1, 1, 0, 0, 0);
                    dtstart = dtstart.AddSeconds(header.TimeOfSample);
                }
                if (dtstart < checkdate)
                {
                    dtstart = DateTime.Now.AddSeconds(-(header.NoOfSamples * header.samplePeriod));

                }

                TextWriter ltrwrbackup = null;
                TextWriter ltrwr = null;
                string line = "";
                int tries = 0;
                // The sensor file is opened for append, up to five attempts 500 ms apart; after
                // the fifth failure busy is cleared, packetsProc decremented and timer1 enabled
                // with restartUDP set, leaving the database unchanged.
                while (true)
                {
                    tries++;
                    try
                    {
                        ltrwr = new StreamWriter(Application.StartupPath + "\\sensor" + sensorid + ".wdf", true, System.Text.Encoding.Default);
                    }
                    catch
                    {
                        if (tries >= 5)
                        {
                            if (ltrwr != null)
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();
                            }

                            try
                            {
                                dr1.BeginEdit();
                                dr1[7] = 0;
                                dr1.EndEdit();
                            }
                            catch { }

                            packetsProc = Convert.ToInt16(packetsProc - 1);
                            dv.Dispose();
                            restartUDP = true;
                            timer1.Enabled = true;
                            return;
                        }
                        else
                        {
                            // Sleeping blocks only this callback thread; OnReceive has already
                            // armed the next receive.
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }
                    }
                    break;
                }

                bool backup = false;
                // An empty datacopypath disables the backup copy.
                if (globalclass.datacopypath != "")
                {
                    backup = true;
                    int backuptries = 0;
                    while (true)
                    {
                        backuptries++;
                        try
                        {
                            // Each batch gets its own backup file named by machine, sensor id and
                            // sample start number, overwritten if it exists.
                            ltrwrbackup = new StreamWriter(globalclass.datacopypath + "\\" + Environment.MachineName.ToString() + "_instrument" + sensorid.ToString() + "_" + header.SampleStartNumber.ToString() + ".wdf", false, System.Text.Encoding.Default);
                        }
                        catch
                        {
                            if (backuptries >= 5)
                            {
                                // After five failed attempts the backup path is cleared in
                                // globalclass, so later batches skip the backup until it is set
                                // again.
                                globalclass.datacopypath = "";
                                backup = false;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }
                        break;
                    }
                }

                if (backup)
                {
                    // The backup begins with the sensor's configuration text from
                    // Config.getSensorConfig, followed by the same lines as the main file.
                    ltrwrbackup.Write(Config.getSensorConfig(Convert.ToInt32(sensorid), header.Status));
                }

                // Two-byte products (2,1), (4,1) and (3,1): temperature in tenths of a degree,
                // humidity written as 0.
                if (header.ProductID[2] == 2 && header.ProductID[3] == 1 || (header.ProductID[2] == 4 && header.ProductID[3] == 1 || (header.ProductID[2] == 3 && header.ProductID[3] == 1)))
                {
                    int triesr = 0;
                    int i = 0;
                    // i advances only after a sample is handled, so an exception in the body
                    // retries the same sample after 500 ms; once triesr has reached 5 in the
                    // catch, the writer is closed and the method stops as for a failed open.
                    while (i < readings.Length)
                    {
                        triesr++;
                        try
                        {
                            line = "";
                            lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                            // Product (3,1) marks brownout with an offset of 15000: raw values
                            // between -30000 and -15000 get +15000, values above 15000 get -15000,
                            // and brownout becomes 1; e.g. 15215 becomes 215, 21.5 degrees with
                            // flag 1.
                            if (header.ProductID[2] == 3 && header.ProductID[3] == 1)
                            {
                                if (lastreaddatasaveTemp3 < -15000 && lastreaddatasaveTemp3 > -30000)
                                {
                                    lastreaddatasaveTemp3 = Convert.ToInt16(lastreaddatasaveTemp3 + 15000);
                                    brownout = 1;
                                }
                                else if (lastreaddatasaveTemp3 > 15000)
                                {
                                    lastreaddatasaveTemp3 = Convert.ToInt16(lastreaddatasaveTemp3 - 15000);
                                    brownout = 1;
                                }
                                else
                                {
                                    brownout = 0;
                                }
                            }
                            lastreaddatasaveTemp = 0;
                            // Values above -30000 are readings; the rest are error sentinels.
                            if (lastreaddatasaveTemp3 > -30000)
                            {
                                lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 10;

                                // Line format: first-sample time, temperature with '.' as
                                // separator, humidity, sample start number and receive time, with
                                // the brownout flag as a sixth field for (3,1); getSensors parses
                                // only five-field lines.
                                line = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;
                                if (header.ProductID[2] == 3 && header.ProductID[3] == 1)
                                {
                                    line = line + "," + brownout.ToString();
                                }

                                ltrwr.WriteLine(line);
                                if (backup)
                                {
                                    ltrwrbackup.WriteLine(line);
                                }
                                // A valid sample resets the error code and the cached inerror
                                // flag, so only an error not followed by a valid sample reaches
                                // the database update.
                                errors = 0;

                                dr1.BeginEdit();
                                dr1[8] = 0;
                                dr1.EndEdit();
                            }
                            else
                            {
                                // On a sentinel the file is closed before raiseError regenerates
                                // the CSV and reopened afterwards; the sentinel itself is not
                                // written.
                                ltrwr.Close();
                                ltrwr.Dispose();
                                System.Threading.Thread.Sleep(500);

                                // Sentinels map as in setAlarm: -32768 to 1, -32740 to 2, -32750
                                // to 3, others to 10.
                                if (lastreaddatasaveTemp3 == Convert.ToInt16(-32768))
                                {
                                    errors = 1;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32740))
                                {
                                    errors = 2;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32750))
                                {
                                    errors = 3;
                                }
                                else
                                {
                                    errors = 10;
                                }

                                // raiseError returns true on both of its exits, so the file is
                                // reopened here, again with up to five attempts 500 ms apart.
                                if (raiseError(sensorid, header, lastreaddatasaveTemp3))
                                {
                                    triesr = 0;
                                    while (true)
                                    {
                                        triesr++;
                                        try
                                        {
                                            ltrwr = new StreamWriter(Application.StartupPath + "\\sensor" + sensorid + ".wdf", true, System.Text.Encoding.Default);
                                            break;
                                        }
                                        catch
                                        {
                                            if (triesr >= 5)
                                            {
                                                ltrwr.Close();
                                                ltrwr.Dispose();

                                                try
                                                {
                                                    dr1.BeginEdit();
                                                    dr1[7] = 0;
                                                    dr1.EndEdit();
                                                }
                                                catch { }

                                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                                dv.Dispose();
                                                restartUDP = true;
                                                timer1.Enabled = true;
                                                return;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(500);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                // inerror stays 1 unless a later valid sample in the batch clears
                                // it.
                                dr1.BeginEdit();
                                dr1[8] = 1;
                                dr1.EndEdit();
                            }
                        }
                        catch
                        {
                            if (triesr >= 5)
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();

                                try
                                {
                                    dr1.BeginEdit();
                                    dr1[7] = 0;
                                    dr1.EndEdit();
                                }
                                catch { }

                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                dv.Dispose();
                                restartUDP = true;
                                timer1.Enabled = true;
                                return;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }

                        // Timestamps advance by samplePeriod per sample, including sentinel
                        // samples that write no line.
                        dtstart = dtstart.AddSeconds(header.samplePeriod);
                        i += 2;
                    }
                    // tf2 equals -samplePeriod, moving dtstart from one period past the last
                    // sample back to the last sample itself; e.g. a period of 60 gives -60.
                    int tf2 = Convert.ToInt32(header.samplePeriod - (2 * header.samplePeriod));
                    dtstart = dtstart.AddSeconds(tf2);
                    // When the last sample was a sentinel, the cached temperature is written
                    // instead; a null or unconvertible value gives 0.
                    if (lastreaddatasaveTemp3 <= -30000)
                    {
                        try
                        {
                            lastreaddatasaveTemp2 = Convert.ToSingle(dr1[2], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            lastreaddatasaveTemp2 = 0;
                        }

                    }

                    // Without a probe error, a new error while the stored code was 2 or 3 is
                    // reported as 4.
                    if (proberr == false)
                    {
                        if (errorsCheck == 2 || errorsCheck == 3)
                        {
                            if (errors != 0)
                            {
                                errors = 4;
                            }
                        }
                    }

                    // With a probe error and no sentinel code, products (2,1), (7,1) and (3,1) get
                    // 3 and all others 2.
                    if (proberr == true && errors == 0)
                    {
                        if ((header.ProductID[2] == 2 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 3 && header.ProductID[3] == 1))
                        {
                            errors = 3;
                        }
                        else
                        {
                            errors = 2;
                        }
                    }

                    OleDbCommand bstrql2s = new System.Data.OleDb.OleDbCommand("UPDATE sensors set temperature = @temperature, humidity = @humidity, maxreaddate = @maxreaddate, maxrecdate = @maxrecdate, maxsamplestart = @maxsamplestart, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                    bstrql2s.Parameters.AddWithValue("@temperature", Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture));
                    // Humidity is passed as an integer here, as in the four-byte default branch;
                    // the (8,1) and (6,1)/(7,1) branches pass a Single.
                    bstrql2s.Parameters.AddWithValue("@humidity", Convert.ToInt32(lastreaddatasaveTemp));
                    // maxreaddate and maxrecdate are passed as strings built from
                    // ToShortDateString, so their form follows the machine's date settings.
                    bstrql2s.Parameters.AddWithValue("@maxreaddate", dtstart.ToShortDateString() + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second);
                    bstrql2s.Parameters.AddWithValue("@maxrecdate", dtend.ToShortDateString() + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second);
                    // maxsamplestart is what the next batch's SampleStartNumber is compared
                    // against.
                    bstrql2s.Parameters.AddWithValue("@maxsamplestart", header.SampleStartNumber);
                    bstrql2s.Parameters.AddWithValue("@errorcode", errors);
                    bstrql2s.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    try
                    {
                        bstrql2s.ExecuteNonQuery();
                    }
                    catch { }
                    bstrql2s.Dispose();
                    // The cached row mirrors the database update and clears busy so checkMac
                    // accepts the sensor's next datagram.
                    dr1.BeginEdit();
                    if (lastreaddatasaveTemp3 > -30000)
                    {
                        // A sentinel last sample leaves the cached temperature as it was.
                        dr1[2] = Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture);
                    }
                    dr1[3] = Convert.ToInt32(lastreaddatasaveTemp);
                    dr1[4] = dtstart;
                    dr1[5] = dtend;
                    dr1[6] = header.SampleStartNumber;
                    dr1[7] = 0;
                    dr1.EndEdit();

                    // The backup and main writers are closed only after the database update.
                    if (backup)
                    {
                        ltrwrbackup.Close();
                        ltrwrbackup.Dispose();
                    }
                    ltrwr.Close();
                    ltrwr.Dispose();
                    dv.Dispose();
                }
                else if (header.ProductID[2] == 8 && header.ProductID[3] == 1)
                {
                    // Product (8,1): four bytes per sample, temperature in hundredths at offset 0
                    // and humidity in tenths at offset 2; write, error and update steps match the
                    // two-byte branch.
                    int triesr = 0;
                    int i = 0;
                    while (i < readings.Length)
                    {
                        triesr++;
                        try
                        {
                            line = "";
                            lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                            Int16 getlh = BitConverter.ToInt16(readings, i + 2);
                            // Humidity in tenths, e.g. raw 455 becomes 45.5.
                            lastreaddatasaveTemp = Convert.ToSingle(getlh, CultureInfo.InvariantCulture) / 10;
                            if (lastreaddatasaveTemp3 > -30000)
                            {
                                // Hundredths of a degree, e.g. raw 2150 becomes 21.5.
                                lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 100;

                                line = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                ltrwr.WriteLine(line);
                                if (backup)
                                {
                                    ltrwrbackup.WriteLine(line);
                                }
                                errors = 0;

                                dr1.BeginEdit();
                                dr1[8] = 0;
                                dr1.EndEdit();

                            }
                            else
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();
                                System.Threading.Thread.Sleep(500);
                                if (lastreaddatasaveTemp3 == Convert.ToInt16(-32768))
                                {
                                    errors = 1;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32740))
                                {
                                    errors = 2;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32750))
                                {
                                    errors = 3;
                                }
                                else
                                {
                                    errors = 10;
                                }
                                // raiseError regenerates the CSV before the file is reopened, as
                                // in the two-byte branch.
                                if (raiseError(sensorid, header, lastreaddatasaveTemp3))
                                {
                                    triesr = 0;
                                    while (true)
                                    {
                                        triesr++;
                                        try
                                        {
                                            ltrwr = new StreamWriter(Application.StartupPath + "\\sensor" + sensorid + ".wdf", true, System.Text.Encoding.Default);
                                            break;
                                        }
                                        catch
                                        {
                                            if (triesr >= 5)
                                            {
                                                ltrwr.Close();
                                                ltrwr.Dispose();

                                                try
                                                {
                                                    dr1.BeginEdit();
                                                    dr1[7] = 0;
                                                    dr1.EndEdit();
                                                }
                                                catch { }

                                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                                dv.Dispose();
                                                restartUDP = true;
                                                timer1.Enabled = true;
                                                return;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(500);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                dr1.BeginEdit();
                                dr1[8] = 1;
                                dr1.EndEdit();
                            }
                        }
                        catch
                        {
                            if (triesr >= 5)
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();

                                try
                                {
                                    dr1.BeginEdit();
                                    dr1[7] = 0;
                                    dr1.EndEdit();
                                }
                                catch { }

                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                dv.Dispose();
                                restartUDP = true;
                                timer1.Enabled = true;
                                return;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }

                        // Four bytes per sample, so i advances by 4.
                        dtstart = dtstart.AddSeconds(header.samplePeriod);
                        i += 4;
                    }
                    int tf2 = Convert.ToInt32(header.samplePeriod - (2 * header.samplePeriod));
                    dtstart = dtstart.AddSeconds(tf2);
                    // Here both the cached temperature and humidity replace the values of a
                    // trailing sentinel.
                    if (lastreaddatasaveTemp3 <= -30000)
                    {
                        try
                        {
                            lastreaddatasaveTemp2 = Convert.ToSingle(dr1[2], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            lastreaddatasaveTemp2 = 0;
                        }
                        try
                        {
                            lastreaddatasaveTemp = Convert.ToSingle(dr1[3], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            lastreaddatasaveTemp = 0;
                        }

                    }

                    if (proberr == false)
                    {
                        if (errorsCheck == 2 || errorsCheck == 3)
                        {
                            if (errors != 0)
                            {
                                errors = 4;
                            }
                        }
                    }

                    if (proberr == true && errors == 0)
                    {
                        if ((header.ProductID[2] == 2 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 3 && header.ProductID[3] == 1))
                        {
                            errors = 3;
                        }
                        else
                        {
                            errors = 2;
                        }
                    }

                    OleDbCommand bstrql2s = new System.Data.OleDb.OleDbCommand("UPDATE sensors set temperature = @temperature, humidity = @humidity, maxreaddate = @maxreaddate, maxrecdate = @maxrecdate, maxsamplestart = @maxsamplestart, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                    bstrql2s.Parameters.AddWithValue("@temperature", Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture));
                    bstrql2s.Parameters.AddWithValue("@humidity", Convert.ToSingle(lastreaddatasaveTemp, CultureInfo.InvariantCulture));
                    bstrql2s.Parameters.AddWithValue("@maxreaddate", dtstart.ToShortDateString() + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second);
                    bstrql2s.Parameters.AddWithValue("@maxrecdate", dtend.ToShortDateString() + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second);
                    bstrql2s.Parameters.AddWithValue("@maxsamplestart", header.SampleStartNumber);
                    bstrql2s.Parameters.AddWithValue("@errorcode", errors);
                    bstrql2s.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    try
                    {
                        bstrql2s.ExecuteNonQuery();
                    }
                    catch { }
                    bstrql2s.Dispose();
                    dr1.BeginEdit();
                    if (lastreaddatasaveTemp3 > -30000)
                    {
                        dr1[2] = Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture);
                    }
                    dr1[3] = Convert.ToSingle(lastreaddatasaveTemp, CultureInfo.InvariantCulture);
                    dr1[4] = dtstart;
                    dr1[5] = dtend;
                    dr1[6] = header.SampleStartNumber;
                    dr1[7] = 0;
                    dr1.EndEdit();

                    if (backup)
                    {
                        ltrwrbackup.Close();
                        ltrwrbackup.Dispose();
                    }
                    ltrwr.Close();
                    ltrwr.Dispose();
                    dv.Dispose();
                }
                else if (header.ProductID[2] == 7 && header.ProductID[3] == 1 || header.ProductID[2] == 6 && header.ProductID[3] == 1)
                {
                    // Products (7,1) and (6,1): two bytes per sample in hundredths of a degree
                    // with humidity 0; the write, error and update steps are those of the two-byte
                    // branch.
                    int triesr = 0;
                    int i = 0;
                    while (i < readings.Length)
                    {
                        triesr++;
                        try
                        {
                            line = "";
                            lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                            lastreaddatasaveTemp = 0;
                            if (lastreaddatasaveTemp3 > -30000)
                            {
                                // Hundredths, e.g. raw -550 becomes -5.5.
                                lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 100;

                                line = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                ltrwr.WriteLine(line);
                                if (backup)
                                {
                                    ltrwrbackup.WriteLine(line);
                                }
                                errors = 0;

                                dr1.BeginEdit();
                                dr1[8] = 0;
                                dr1.EndEdit();
                            }
                            else
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();
                                System.Threading.Thread.Sleep(500);
                                if (lastreaddatasaveTemp3 == Convert.ToInt16(-32768))
                                {
                                    errors = 1;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32740))
                                {
                                    errors = 2;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32750))
                                {
                                    errors = 3;
                                }
                                else
                                {
                                    errors = 10;
                                }
                                if (raiseError(sensorid, header, lastreaddatasaveTemp3))
                                {
                                    triesr = 0;
                                    while (true)
                                    {
                                        triesr++;
                                        try
                                        {
                                            ltrwr = new StreamWriter(Application.StartupPath + "\\sensor" + sensorid + ".wdf", true, System.Text.Encoding.Default);
                                            break;
                                        }
                                        catch
                                        {
                                            if (triesr >= 5)
                                            {
                                                ltrwr.Close();
                                                ltrwr.Dispose();

                                                try
                                                {
                                                    dr1.BeginEdit();
                                                    dr1[7] = 0;
                                                    dr1.EndEdit();
                                                }
                                                catch { }

                                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                                dv.Dispose();
                                                restartUDP = true;
                                                timer1.Enabled = true;
                                                return;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(500);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                dr1.BeginEdit();
                                dr1[8] = 1;
                                dr1.EndEdit();
                            }
                        }
                        catch
                        {
                            if (triesr >= 5)
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();

                                try
                                {
                                    dr1.BeginEdit();
                                    dr1[7] = 0;
                                    dr1.EndEdit();
                                }
                                catch { }

                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                dv.Dispose();
                                restartUDP = true;
                                timer1.Enabled = true;
                                return;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }

                        dtstart = dtstart.AddSeconds(header.samplePeriod);
                        i += 2;
                    }
                    int tf2 = Convert.ToInt32(header.samplePeriod - (2 * header.samplePeriod));
                    dtstart = dtstart.AddSeconds(tf2);
                    // Only the temperature falls back to the cached value; humidity is already 0
                    // for this group.
                    if (lastreaddatasaveTemp3 <= -30000)
                    {
                        try
                        {
                            lastreaddatasaveTemp2 = Convert.ToSingle(dr1[2], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            lastreaddatasaveTemp2 = 0;
                        }

                    }

                    if (proberr == false)
                    {
                        if (errorsCheck == 2 || errorsCheck == 3)
                        {
                            if (errors != 0)
                            {
                                errors = 4;
                            }
                        }
                    }

                    if (proberr == true && errors == 0)
                    {
                        if ((header.ProductID[2] == 2 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 3 && header.ProductID[3] == 1))
                        {
                            errors = 3;
                        }
                        else
                        {
                            errors = 2;
                        }
                    }

                    OleDbCommand bstrql2s = new System.Data.OleDb.OleDbCommand("UPDATE sensors set temperature = @temperature, humidity = @humidity, maxreaddate = @maxreaddate, maxrecdate = @maxrecdate, maxsamplestart = @maxsamplestart, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                    bstrql2s.Parameters.AddWithValue("@temperature", Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture));
                    bstrql2s.Parameters.AddWithValue("@humidity", Convert.ToSingle(lastreaddatasaveTemp, CultureInfo.InvariantCulture));
                    bstrql2s.Parameters.AddWithValue("@maxreaddate", dtstart.ToShortDateString() + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second);
                    bstrql2s.Parameters.AddWithValue("@maxrecdate", dtend.ToShortDateString() + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second);
                    bstrql2s.Parameters.AddWithValue("@maxsamplestart", header.SampleStartNumber);
                    bstrql2s.Parameters.AddWithValue("@errorcode", errors);
                    bstrql2s.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    try
                    {
                        bstrql2s.ExecuteNonQuery();
                    }
                    catch { }
                    bstrql2s.Dispose();
                    dr1.BeginEdit();
                    if (lastreaddatasaveTemp3 > -30000)
                    {
                        dr1[2] = Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture);
                    }
                    dr1[3] = Convert.ToSingle(lastreaddatasaveTemp, CultureInfo.InvariantCulture);
                    dr1[4] = dtstart;
                    dr1[5] = dtend;
                    dr1[6] = header.SampleStartNumber;
                    dr1[7] = 0;
                    dr1.EndEdit();

                    if (backup)
                    {
                        ltrwrbackup.Close();
                        ltrwrbackup.Dispose();
                    }
                    ltrwr.Close();
                    ltrwr.Dispose();
                    dv.Dispose();
                }
                else
                {
                    // All other products: four bytes per sample, temperature in tenths at offset 0
                    // and whole-percent humidity in the single byte at offset 2.
                    int triesr = 0;
                    int i = 0;
                    while (i < readings.Length)
                    {
                        triesr++;
                        try
                        {
                            line = "";
                            lastreaddatasaveTemp3 = BitConverter.ToInt16(readings, i);
                            // The humidity byte is read as 0 to 255; byte i + 3 is not read.
                            lastreaddatasaveTemp = Convert.ToInt16(readings[i + 2]);
                            if (lastreaddatasaveTemp3 > -30000)
                            {
                                // Tenths of a degree, e.g. raw 215 becomes 21.5.
                                lastreaddatasaveTemp2 = Convert.ToDouble(lastreaddatasaveTemp3, CultureInfo.InvariantCulture) / 10;

                                line = dtstart.Year + "-" + dtstart.Month + "-" + dtstart.Day + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second + "," + lastreaddatasaveTemp2.ToString().Replace(",", ".") + "," + lastreaddatasaveTemp.ToString() + "," + header.SampleStartNumber.ToString() + "," + dtend.Year + "-" + dtend.Month + "-" + dtend.Day + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second;

                                ltrwr.WriteLine(line);
                                if (backup)
                                {
                                    ltrwrbackup.WriteLine(line);
                                }
                                errors = 0;

                                dr1.BeginEdit();
                                dr1[8] = 0;
                                dr1.EndEdit();
                            }
                            else
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();
                                System.Threading.Thread.Sleep(500);
                                if (lastreaddatasaveTemp3 == Convert.ToInt16(-32768))
                                {
                                    errors = 1;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32740))
                                {
                                    errors = 2;
                                }
                                else if (lastreaddatasaveTemp3 == Convert.ToInt16(-32750))
                                {
                                    errors = 3;
                                }
                                else
                                {
                                    errors = 10;
                                }
                                if (raiseError(sensorid, header, lastreaddatasaveTemp3))
                                {
                                    triesr = 0;
                                    while (true)
                                    {
                                        triesr++;
                                        try
                                        {
                                            ltrwr = new StreamWriter(Application.StartupPath + "\\sensor" + sensorid + ".wdf", true, System.Text.Encoding.Default);
                                            break;
                                        }
                                        catch
                                        {
                                            if (triesr >= 5)
                                            {
                                                ltrwr.Close();
                                                ltrwr.Dispose();

                                                try
                                                {
                                                    dr1.BeginEdit();
                                                    dr1[7] = 0;
                                                    dr1.EndEdit();
                                                }
                                                catch { }

                                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                                dv.Dispose();
                                                restartUDP = true;
                                                timer1.Enabled = true;
                                                return;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(500);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                dr1.BeginEdit();
                                dr1[8] = 1;
                                dr1.EndEdit();
                            }
                        }
                        catch
                        {
                            if (triesr >= 5)
                            {
                                ltrwr.Close();
                                ltrwr.Dispose();

                                try
                                {
                                    dr1.BeginEdit();
                                    dr1[7] = 0;
                                    dr1.EndEdit();
                                }
                                catch { }

                                packetsProc = Convert.ToInt16(packetsProc - 1);
                                dv.Dispose();
                                restartUDP = true;
                                timer1.Enabled = true;
                                return;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }

                        dtstart = dtstart.AddSeconds(header.samplePeriod);
                        i += 4;
                    }
                    int tf2 = Convert.ToInt32(header.samplePeriod - (2 * header.samplePeriod));
                    dtstart = dtstart.AddSeconds(tf2);
                    // Both cached temperature and humidity replace a trailing sentinel, as in the
                    // (8,1) branch.
                    if (lastreaddatasaveTemp3 <= -30000)
                    {
                        try
                        {
                            lastreaddatasaveTemp2 = Convert.ToSingle(dr1[2], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            lastreaddatasaveTemp2 = 0;
                        }
                        try
                        {
                            lastreaddatasaveTemp = Convert.ToSingle(dr1[3], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            lastreaddatasaveTemp = 0;
                        }
                    }
                    if (proberr == false)
                    {
                        if (errorsCheck == 2 || errorsCheck == 3)
                        {
                            if (errors != 0)
                            {
                                errors = 4;
                            }
                        }
                    }

                    if (proberr == true && errors == 0)
                    {
                        if ((header.ProductID[2] == 2 && header.ProductID[3] == 1) || (header.ProductID[2] == 7 && header.ProductID[3] == 1) || (header.ProductID[2] == 3 && header.ProductID[3] == 1))
                        {
                            errors = 3;
                        }
                        else
                        {
                            errors = 2;
                        }
                    }

                    OleDbCommand bstrql2s = new System.Data.OleDb.OleDbCommand("UPDATE sensors set temperature = @temperature, humidity = @humidity, maxreaddate = @maxreaddate, maxrecdate = @maxrecdate, maxsamplestart = @maxsamplestart, errorcode = @errorcode where sensorid = @sensorid", globalclass.dbconn);
                    bstrql2s.Parameters.AddWithValue("@temperature", Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture));
                    bstrql2s.Parameters.AddWithValue("@humidity", Convert.ToInt32(lastreaddatasaveTemp));
                    bstrql2s.Parameters.AddWithValue("@maxreaddate", dtstart.ToShortDateString() + " " + dtstart.Hour + ":" + dtstart.Minute + ":" + dtstart.Second);
                    bstrql2s.Parameters.AddWithValue("@maxrecdate", dtend.ToShortDateString() + " " + dtend.Hour + ":" + dtend.Minute + ":" + dtend.Second);
                    bstrql2s.Parameters.AddWithValue("@maxsamplestart", header.SampleStartNumber);
                    bstrql2s.Parameters.AddWithValue("@errorcode", errors);
                    bstrql2s.Parameters.AddWithValue("@sensorid", Convert.ToInt32(sensorid));
                    try
                    {
                        bstrql2s.ExecuteNonQuery();
                    }
                    catch { }
                    bstrql2s.Dispose();
                    dr1.BeginEdit();
                    if (lastreaddatasaveTemp3 > -30000)
                    {
                        dr1[2] = Convert.ToSingle(lastreaddatasaveTemp2, CultureInfo.InvariantCulture);
                    }
                    dr1[3] = Convert.ToInt32(lastreaddatasaveTemp);
                    dr1[4] = dtstart;
                    dr1[5] = dtend;
                    dr1[6] = header.SampleStartNumber;
                    dr1[7] = 0;
                    dr1.EndEdit();

                    if (backup)
                    {
                        ltrwrbackup.Close();
                        ltrwrbackup.Dispose();
                    }
                    ltrwr.Close();
                    ltrwr.Dispose();
                    dv.Dispose();
                }
            }

            // Decrements packetsProc for every path that did not return early, including an
            // unknown sender.
            packetsProc = Convert.ToInt16(packetsProc - 1);

        }


        /// <summary>
        /// Regenerates the sensor's CSV through globalclass.createCSV, retrying up to 10 times with
        /// one timer3 tick between attempts. It returns true both on success and after the tenth
        /// failure.
        /// </summary>
        private bool raiseError(string sensorid, message1 header, Int16 rawTemperature)
        {
            int tries = 0;
            while (true)
            {
                tries++;
                if (globalclass.createCSV(Convert.ToInt32(sensorid), false, true, false))
                    break;
                else
                {
                    if (tries >= 10)
                    {
                        return true;
                    }
                    else
                    {
                        // Same timer3 wait as in saveReadings: clear gobuild, enable timer3, pump
                        // messages until timer3_Tick sets it.
                        gobuild = false;
                        timer3.Enabled = true;
                        do
                        {
                            System.Windows.Forms.Application.DoEvents();
                        } while (!gobuild);
                        timer3.Enabled = false;
                        continue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the static hostips and subnets arrays with each IPv4 address and mask of
        /// network interfaces that are up, skipping entries with no mask or an all-zero mask. The
        /// arrays are replaced only when at least one address is found, so an empty result keeps
        /// the previous lists; any exception shows a message box.
        /// </summary>
        public static void lookupips()
        {
            try
            {
                // This local list hides the static string field hostip, which is therefore not set
                // here.
                ArrayList hostip = new ArrayList();
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties ipProperties = adapter.GetIPProperties();
                        foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                        {
                            if (ip.IPv4Mask != null && ip.IPv4Mask.ToString() != "0.0.0.0")
                            {
                                // Address and mask are joined with a comma here and split again
                                // below into the two parallel arrays.
                                hostip.Add(ip.Address.ToString() + "," + ip.IPv4Mask.ToString());

                            }
                        }
                    }
                }

                if (hostip.Count > 0)
                {
                    hostips = new string[hostip.Count];
                    subnets = new string[hostip.Count];
                    for (int i = 0; i < hostip.Count; i++)
                    {
                        string[] fromipsubs = hostip[i].ToString().Split(',');
                        hostips[i] = fromipsubs[0];
                        subnets[i] = fromipsubs[1];
                    }
                }
            }
            catch
            {
                MessageBox.Show("Error finding IP");
            }
        }

        /// <summary>
        /// Clears the busy flag on every cached sensor so no sensor stays rejected by checkMac
        /// after an earlier run.
        /// </summary>
        public void resetBusy()
        {
            DataView dv = new DataView(loggers);
            dv.RowStateFilter = DataViewRowState.CurrentRows;
            DataRow dr1 = null;
            for (int j = 0; j < dv.Count; j++)
            {
                dr1 = dv[j].Row;
                dr1.BeginEdit();
                dr1[7] = 0;
                dr1.EndEdit();

            }
            dv.Dispose();
        }

        /// <summary>
        /// Final shutdown step: stops timer1, sets forceClose and closing, waits with DoEvents
        /// until packetsProc reaches zero, writes safe_to_close = 1, closes the socket between two
        /// half-second sleeps and calls the parent's hidelistener with restartUDP.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            forceClose = true;
            // Started before the wait so a count that never reaches zero holds shutdown for at
            // most one timeOutTimer interval.
            timeOutTimer.Enabled = true;
            timer1.Enabled = false;
            closing = true;
            do
            {
                System.Windows.Forms.Application.DoEvents();
            } while (packetsProc > 0);
            OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("UPDATE closing set safe_to_close = 1", globalclass.dbconn);
            bstrql.ExecuteNonQuery();
            bstrql.Dispose();

            // Stopped after the wait so it cannot zero packetsProc later.
            timeOutTimer.Enabled = false;
            System.Threading.Thread.Sleep(500);
            try
            {
                serverSocket.Close();
            }
            catch
            { }
            System.Threading.Thread.Sleep(500);
            // restartUDP tells the parent whether the listener ended after a failure.
            m_parent.hidelistener(restartUDP);
        }

        /// <summary>
        /// Unpacks the 44-byte header: single bytes by index and multi-byte fields through
        /// BitConverter in machine byte order; byte 31 and bytes 42–43 are not read.
        /// </summary>
        private message1 fromMessage1Bytes(byte[] arr)
        {
            message1 str;
            str = new message1();
            str.ProductID = new byte[4];
            str.ProductID[0] = arr[0];
            str.ProductID[1] = arr[1];
            str.ProductID[2] = arr[2];
            str.ProductID[3] = arr[3];
            str.SourceId = new byte[6];
            str.SourceId[0] = arr[4];
            str.SourceId[1] = arr[5];
            str.SourceId[2] = arr[6];
            str.SourceId[3] = arr[7];
            str.SourceId[4] = arr[8];
            str.SourceId[5] = arr[9];
            str.MessageType = arr[10];
            str.MessageNumber = arr[11];
            // On little-endian hosts this matches the low-byte-first order the pack methods write.
            str.Status = BitConverter.ToUInt32(arr, 12);
            // BitConverter.ToString yields dash-separated hex pairs for the 12 name bytes, not the
            // characters.
            str.SensorName = BitConverter.ToString(arr, 16, 12).Trim();
            str.samplePeriod = BitConverter.ToUInt16(arr, 28);
            str.RSSI = arr[30];
            str.SampleStartNumber = BitConverter.ToUInt32(arr, 32);
            str.TimeOfSample = BitConverter.ToInt32(arr, 36);
            str.NoOfSamples = BitConverter.ToUInt16(arr, 40);
            return str;
        }

        /// <summary>
        /// Unpacks a type-2 header: the first 16 bytes as in message1, four data bytes at 16–19,
        /// two signed limits at 20–23 and two byte limits at 24–25.
        /// </summary>
        private message2 fromMessage2Bytes(byte[] arr)
        {
            message2 str;
            str = default(message2);
            str.ProductID = new byte[4];
            str.ProductID[0] = arr[0];
            str.ProductID[1] = arr[1];
            str.ProductID[2] = arr[2];
            str.ProductID[3] = arr[3];
            str.SourceId = new byte[6];
            str.SourceId[0] = arr[4];
            str.SourceId[1] = arr[5];
            str.SourceId[2] = arr[6];
            str.SourceId[3] = arr[7];
            str.SourceId[4] = arr[8];
            str.SourceId[5] = arr[9];
            str.MessageType = arr[10];
            str.MessageNumber = arr[11];
            str.Status = BitConverter.ToUInt32(arr, 12);
            str.Data = new byte[4];
            str.Data[0] = arr[16];
            str.Data[1] = arr[17];
            str.Data[2] = arr[18];
            str.Data[3] = arr[19];
            str.TempHighAlarm = BitConverter.ToInt16(arr, 20);
            str.TempLowAlarm = BitConverter.ToInt16(arr, 22);
            str.HumidHighAlarm = arr[24];
            str.HumidLowAlarm = arr[25];
            return str;
        }

        /// <summary>
        /// Packs a message3 into 24 bytes in field order, writing Status and TimeReference low byte
        /// first; the type byte is fixed at 3 whatever MessageType holds.
        /// </summary>
        private byte[] getMessage3Bytes(message3 str)
        {
            int num = 24;
            byte[] arr = new byte[num];
            arr[0] = str.ProductID[0];
            arr[1] = str.ProductID[1];
            arr[2] = str.ProductID[2];
            arr[3] = str.ProductID[3];
            arr[4] = str.TargetID[0];
            arr[5] = str.TargetID[1];
            arr[6] = str.TargetID[2];
            arr[7] = str.TargetID[3];
            arr[8] = str.TargetID[4];
            arr[9] = str.TargetID[5];
            arr[10] = 3;
            arr[11] = str.MessageNumber;
            // Status is split low byte first, e.g. 1048576 (bit 20) becomes 0, 0, 16, 0.
            arr[12] = (byte)(str.Status);
            arr[13] = (byte)(str.Status >> 8);
            arr[14] = (byte)(str.Status >> 16);
            arr[15] = (byte)(str.Status >> 24);
            arr[16] = str.SourceIP[0];
            arr[17] = str.SourceIP[1];
            arr[18] = str.SourceIP[2];
            arr[19] = str.SourceIP[3];
            // TimeReference uses the same low-byte-first split.
            arr[20] = (byte)(str.TimeReference);
            arr[21] = (byte)(str.TimeReference >> 8);
            arr[22] = (byte)(str.TimeReference >> 16);
            arr[23] = (byte)(str.TimeReference >> 24);
            return arr;
        }

        /// <summary>
        /// Packs a message4 into 46 bytes: the 24-byte message3 layout with the type taken from the
        /// struct, then 12 name bytes at 24–35, sample period, transmit rate and both temperature
        /// limits as two bytes each low byte first, and the humidity limits at 44–45.
        /// </summary>
        private byte[] getMessage4Bytes(message4 str)
        {
            int num = 46;
            byte[] arr = new byte[num];
            arr[0] = str.ProductID[0];
            arr[1] = str.ProductID[1];
            arr[2] = str.ProductID[2];
            arr[3] = str.ProductID[3];
            arr[4] = str.TargetID[0];
            arr[5] = str.TargetID[1];
            arr[6] = str.TargetID[2];
            arr[7] = str.TargetID[3];
            arr[8] = str.TargetID[4];
            arr[9] = str.TargetID[5];
            arr[10] = str.MessageType;
            arr[11] = str.MessageNumber;
            arr[12] = (byte)(str.Status);
            arr[13] = (byte)(str.Status >> 8);
            arr[14] = (byte)(str.Status >> 16);
            arr[15] = (byte)(str.Status >> 24);
            arr[16] = str.SourceIP[0];
            arr[17] = str.SourceIP[1];
            arr[18] = str.SourceIP[2];
            arr[19] = str.SourceIP[3];
            arr[20] = (byte)(str.TimeReference);
            arr[21] = (byte)(str.TimeReference >> 8);
            arr[22] = (byte)(str.TimeReference >> 16);
            arr[23] = (byte)(str.TimeReference >> 24);
            // SensorName needs at least 12 entries; the callers build exactly 12.
            arr[24] = str.SensorName[0];
            arr[25] = str.SensorName[1];
            arr[26] = str.SensorName[2];
            arr[27] = str.SensorName[3];
            arr[28] = str.SensorName[4];
            arr[29] = str.SensorName[5];
            arr[30] = str.SensorName[6];
            arr[31] = str.SensorName[7];
            arr[32] = str.SensorName[8];
            arr[33] = str.SensorName[9];
            arr[34] = str.SensorName[10];
            arr[35] = str.SensorName[11];
            arr[36] = (byte)(str.SamplePeriod);
            arr[37] = (byte)(str.SamplePeriod >> 8);
            arr[38] = (byte)(str.TxRate);
            arr[39] = (byte)(str.TxRate >> 8);
            // Signed limits are split as two's complement, e.g. -100 becomes 156, 255.
            arr[40] = (byte)(str.TempHighAlarm);
            arr[41] = (byte)(str.TempHighAlarm >> 8);
            arr[42] = (byte)(str.TempLowAlarm);
            arr[43] = (byte)(str.TempLowAlarm >> 8);
            arr[44] = str.HumidHighAlarm;
            arr[45] = str.HumidLowAlarm;
            return arr;
        }

        /// <summary>
        /// Packs a message5 into 56 bytes: the message4 layout in bytes 0–45, the four alarm delays
        /// as two-byte values at 46–53, then the probe selection and audit bytes.
        /// </summary>
        private byte[] getMessage5Bytes(message5 str)
        {
            int num = 56;
            byte[] arr = new byte[num];
            arr[0] = str.ProductID[0];
            arr[1] = str.ProductID[1];
            arr[2] = str.ProductID[2];
            arr[3] = str.ProductID[3];
            arr[4] = str.TargetID[0];
            arr[5] = str.TargetID[1];
            arr[6] = str.TargetID[2];
            arr[7] = str.TargetID[3];
            arr[8] = str.TargetID[4];
            arr[9] = str.TargetID[5];
            arr[10] = str.MessageType;
            arr[11] = str.MessageNumber;
            arr[12] = (byte)(str.Status);
            arr[13] = (byte)(str.Status >> 8);
            arr[14] = (byte)(str.Status >> 16);
            arr[15] = (byte)(str.Status >> 24);
            arr[16] = str.SourceIP[0];
            arr[17] = str.SourceIP[1];
            arr[18] = str.SourceIP[2];
            arr[19] = str.SourceIP[3];
            arr[20] = (byte)(str.TimeReference);
            arr[21] = (byte)(str.TimeReference >> 8);
            arr[22] = (byte)(str.TimeReference >> 16);
            arr[23] = (byte)(str.TimeReference >> 24);
            arr[24] = str.SensorName[0];
            arr[25] = str.SensorName[1];
            arr[26] = str.SensorName[2];
            arr[27] = str.SensorName[3];
            arr[28] = str.SensorName[4];
            arr[29] = str.SensorName[5];
            arr[30] = str.SensorName[6];
            arr[31] = str.SensorName[7];
            arr[32] = str.SensorName[8];
            arr[33] = str.SensorName[9];
            arr[34] = str.SensorName[10];
            arr[35] = str.SensorName[11];
            arr[36] = (byte)(str.SamplePeriod);
            arr[37] = (byte)(str.SamplePeriod >> 8);
            arr[38] = (byte)(str.TxRate);
            arr[39] = (byte)(str.TxRate >> 8);
            arr[40] = (byte)(str.TempHighAlarm);
            arr[41] = (byte)(str.TempHighAlarm >> 8);
            arr[42] = (byte)(str.TempLowAlarm);
            arr[43] = (byte)(str.TempLowAlarm >> 8);
            arr[44] = str.HumidHighAlarm;
            arr[45] = str.HumidLowAlarm;
            // Delays are written low byte first, e.g. 300 becomes 44, 1.
            arr[46] = (byte)(str.TempHighAlarmDelay);
            arr[47] = (byte)(str.TempHighAlarmDelay >> 8);
            arr[48] = (byte)(str.TempLowAlarmDelay);
            arr[49] = (byte)(str.TempLowAlarmDelay >> 8);
            arr[50] = (byte)(str.HumidHighAlarmDelay);
            arr[51] = (byte)(str.HumidHighAlarmDelay >> 8);
            arr[52] = (byte)(str.HumidLowAlarmDelay);
            arr[53] = (byte)(str.HumidLowAlarmDelay >> 8);
            arr[54] = str.ProbeSelection;
            arr[55] = str.audit;
            return arr;
        }

        /// <summary>
        /// Socket rebuild requested by OnReceive or OnSend through globalclass.restartlisten: stops
        /// itself, sets closing so late callbacks are dropped, closes the socket, then creates,
        /// binds and arms a new one the same way as NewUDPListener_Load. After three failed rebuild
        /// attempts it waits one second and restarts the whole application.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            if (globalclass.restartlisten)
            {
                timer2.Enabled = false;
                closing = true;
                // Closing is tried up to three times; after the third failure the loop stops and a
                // new socket is built anyway.
                byte zztries = 0;
                while (true)
                {
                    try
                    {
                        serverSocket.Close();
                    }
                    catch
                    {
                        zztries++;
                        if (zztries < 3)
                        {
                            continue;
                        }
                    }
                    break;
                }
                zztries = 0;
                while (true)
                {
                    try
                    {
                        serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        IPEndPoint ipeServer = new IPEndPoint(IPAddress.Any, 8010);

                        byte[] byTrue = { 0 };
                        byte[] byOut = { 0 };
                        // Same IOControl as at startup, applied before binding.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            serverSocket.IOControl(unchecked((int)0x9800000C), byTrue, byOut);
                        serverSocket.Bind(ipeServer);
                        epSender = (EndPoint)ipeSender;
                        serverSocket.BeginReceiveFrom(this.receivedBytes, 0, this.receivedBytes.Length, SocketFlags.None, ref epSender, new AsyncCallback(this.OnReceive), epSender);

                    }
                    catch
                    {
                        zztries++;
                        if (zztries >= 3)
                        {
                            System.Threading.Thread.Sleep(1000);
                            // Application.Restart closes this instance and starts a new one.
                            System.Windows.Forms.Application.Restart();
                        }
                        else
                        {
                            continue;
                        }
                    }
                    break;
                }
                // Receives are enabled again and the request cleared only after the new socket is
                // armed.
                closing = false;
                globalclass.restartlisten = false;
            }
        }

        /// <summary>
        /// Releases the wait loops in saveReadings and raiseError, which pump messages until
        /// gobuild becomes true.
        /// </summary>
        private void timer3_Tick(object sender, EventArgs e)
        {
            gobuild = true;
        }

        /// <summary>
        /// Polls the closing table once a second: a request_close of 1 starts shutdown through
        /// timer1, any other value re-enables the poll.
        /// </summary>
        private void checkCloseTimer_Tick(object sender, EventArgs e)
        {
            // Disabled while the query runs so ticks do not pile up during a slow query.
            checkCloseTimer.Enabled = false;
            OleDbCommand bstrql = new System.Data.OleDb.OleDbCommand("SELECT request_close from closing", globalclass.dbconn);
            byte rcloset = Convert.ToByte(bstrql.ExecuteScalar());
            bstrql.Dispose();
            if (rcloset == 1)
            {
                closing = true;
                timer1.Enabled = true;
            }
            else
            {
                checkCloseTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Cap for the shutdown waits: after 10 seconds it zeroes packetsProc so the DoEvents loops
        /// in the FormClosing handler and timer1_Tick end even if a save method has not decremented
        /// it.
        /// </summary>
        private void timeOutTimer_Tick(object sender, EventArgs e)
        {
            timeOutTimer.Enabled = false;
            packetsProc = 0;
        }
    }

}
