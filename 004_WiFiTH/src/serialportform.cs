/*
 * Runs a command-and-reply exchange with a sensor over serialPort1 and copies the answers into
 * globalclass fields and into the sensors table. Each public method writes a "#"-prefixed command,
 * enables checktimer and spins on Application.DoEvents until checkit passes a threshold. Meanwhile
 * serialPort1_DataReceived moves incoming text into the readingval box, and checktimer_Tick picks
 * its rules by whatdoin, looks in that text for the matching ":1" (success) or ":2" (error) reply
 * and moves checkit on. A "#CT" reply sets checkit to 100, after which the method resends "#AK"
 * until checkit becomes 101 and then restarts its command sequence. runPluginTest leaves open the
 * port that the other methods write to, so it has to succeed first; the cancel box, the cancelval
 * text and closing the form all end a wait by pushing checkit past every threshold.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace WiFi_TH
{
    public partial class serialportform : Form
    {
        /// <summary>
        /// Owning outerwin form, passed in and stored once by the constructor.
        /// </summary>
        private outerwin m_parent;
        /// <summary>
        /// checktimer_Tick branches on this value first, so each public method sets it before its
        /// first command; the same checkit number stands for a different reply in each mode, and a
        /// mode left from an earlier call would apply the wrong rules.
        /// </summary>
        short whatdoin;                 //setting to determine what the class is doing
        //1 = connecting
        //2 = scanning
        //3 = testing
        //4 = reading
        //5 = writing
        //6 = final connect

        int checkit = 0;
        /// <summary>
        /// Reply prefix that checktimer_Tick tests in mode 3 while checkit is 5 or 6.
        /// runNetworkTest sets it to the prefix that matches the key command it sent, and the tick
        /// appends "1" or "2" to it for the success and error tests.
        /// </summary>
        private string lookfor = "";
        /// <summary>
        /// Tick counter for the current wait. Every method zeroes it before enabling checktimer and
        /// every tick adds one, so with the 500 ms interval a limit of 10 ticks is about 5 seconds,
        /// 60 ticks about 30 seconds and 180 ticks about 90 seconds.
        /// </summary>
        int retryval = 0;
        /// <summary>
        /// Holds the exception message from a failed INSERT so the error box later in runFinalSave
        /// can show it.
        /// </summary>
        string debug = "";


        /// <summary>
        /// Builds the controls and keeps the parent form; the serial port is not opened here.
        /// </summary>
        public serialportform(outerwin form1)
        {
            // Has to run first: it creates serialPort1 and both timers, sets the 500 ms and 2000
            // ms intervals and hooks DataReceived, the two Tick handlers and the cancel box, which
            // every other method relies on.
            InitializeComponent();
            this.m_parent = form1;
        }

        /// <summary>
        /// Does nothing on load; all serial work starts only when a public method is called.
        /// </summary>
        private void serialportform_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns true only when the sensor on port comin answers "#AK:1"; on that path the port
        /// stays open with both buffers emptied, ready for the next method. Any other result,
        /// including an exception, ends in the shared cleanup below that closes the port and
        /// returns false.
        /// </summary>
        public bool runPluginTest(string comin)
        {
            //opens serial port on port specified
            //sends command to sensor
            //returns true if the sensor responds
            readingval.Text = "";
            // Mode 1 makes checktimer_Tick look for "#AK" replies, allowing 10 ticks (about 5 s)
            // for each attempt.
            whatdoin = 1;
            // Counts failed "#AK" resends during a resync: values 0, 1 and 2 are incremented and
            // retried, so the fourth failure gives up.
            int retrycnt = 0;

            // Work goes ahead only when combits.initialiseComm returns 1 for this port name and
            // port; any other result skips straight to the cleanup and returns false.
            if (combits.initialiseComm(comin, serialPort1) == 1)
            {
                // An exception from any serial write or open in here is swallowed, and the method
                // then falls through to the cleanup and false.
                try
                {
                
                    // Left only by the success return or a break; a successful resync comes back
                    // here to send "#AK" again.
                    while(1==1)
                    {
                        serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                        // Resetting after the write is fine because ticks only run inside DoEvents
                        // on this same thread, so no reply can be judged before checkit is back
                        // below 1.
                        checkit = 0;
                        retryval = 0;
                        // Starts the 500 ms polling; the tick, not this method, decides when a
                        // reply has arrived.
                        checktimer.Enabled = true;
                        // Busy wait. DoEvents pumps the message queue so the BeginInvoke callback
                        // from DataReceived and the timer ticks can run on this thread; without it
                        // checkit would never change and the loop would never end. Any value of 1
                        // or more ends it: 1 (success), 2 (error or limit), 100 (resync), 200 or
                        // 300 (cancel).
                        while (checkit < 1)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        // Stopped before the result is read so no later tick can change checkit
                        // while it is being tested.
                        checktimer.Enabled = false;
                        if (checkit == 1)
                        {
                            // Leftover bytes are dropped so the next method starts from empty
                            // receive and send buffers.
                            serialPort1.DiscardInBuffer();
                            serialPort1.DiscardOutBuffer();
                            return true;
                        }
                        else if (checkit == 100)
                        {
                            // Resync after "#CT": resend "#AK" until the tick reports "#AK:1"
                            // (101). The tick's 100 state has no tick limit, so each attempt lasts
                            // until an "#AK" reply or a cancel arrives. A failed attempt sets
                            // checkit back to 100 and tries again; the fourth failure resets
                            // retrycnt and breaks out.
                            while (1 == 1)
                            {
                                // Reopens the port if it was closed, for example by form closing,
                                // before resending.
                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                serialPort1.WriteLine ("#AK" + System.Environment.NewLine);
                                retryval = 0;
                                // Old text is cleared so an "#AK:1" already in the box cannot
                                // satisfy this attempt straight away.
                                readingval.Text = "";
                                // Puts the poll interval back to 500 ms, the same value the
                                // designer sets.
                                checktimer.Interval = 500;
                                checktimer.Enabled = true;
                                // Ends on 101 ("#AK:1"), 102 ("#AK:2") or a cancel value.
                                while (checkit < 101)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 101)
                                {
                                    // Resync succeeded; the check after this loop sends control
                                    // back to the top of the outer loop.
                                    break;
                                }
                                else
                                {                                    
                                    // Three failures have already been counted, so this one ends
                                    // the resync; retrycnt is cleared for any later use.
                                    if (retrycnt >= 3)
                                    {
                                        retrycnt = 0;
                                        break;
                                    }
                                    else
                                    {
                                        retrycnt++;
                                    }
                                    // Back to 100 so the next pass waits for a fresh "#AK" reply
                                    // instead of ending at once on the failed value.
                                    checkit = 100;
                                }
                            }
                            // Only a successful resync (101) goes round the outer loop again to
                            // resend "#AK"; any other value ends the loop and the port is closed
                            // below.
                            if (checkit != 101)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Any other result, such as 2 from "#AK:2" or from the 10-tick limit,
                            // or a cancel value, ends the loop and falls to the cleanup.
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
            // Shared failure cleanup, reached from every path that does not return true.
            try
            {
                // Buffers are only touched while the port is open, since discarding them on a
                // closed port throws; errors here are ignored so the method still returns false.
                if (serialPort1.IsOpen)
                {
                    serialPort1.DiscardOutBuffer();
                    serialPort1.DiscardInBuffer();
                    serialPort1.Close();
                }        
            }
            catch
            {}            
            // Reached on every failure path, including a failed combits.initialiseComm.
            return false;
        }

        /// <summary>
        /// Uses the port left open by runPluginTest and asks in turn for version, MAC and visible
        /// networks, filling globalclass.sensorfv, sensortype, sensormac and networksfound; for the
        /// type strings tested further down it also reads probe settings. Returns false on any
        /// exception, on an error or limit result, or when no network lines come back.
        /// </summary>
        public bool runNetworkScan()
        {
            //gets networks and stores in a string array
            //returns true if no errors occurred
            readingval.Text = "";
            // Mode 2: the tick reads "#VR", "#MR", "#SR" and then "#TT" or "#GP" replies as
            // checkit climbs from 0 to 7; "#SR" and the later steps get 20 ticks (about 10 s)
            // instead of 10.
            whatdoin = 2;
            // Shared by every resync in this call and never reset after a success, so the fourth
            // failed "#AK" attempt in total, across all resyncs, ends the scan with false.
            int retrycnt = 0;
            try
            {
                // A successful resync at any step uses continue to come back here, so the whole
                // scan restarts from "#VR" and every global set so far is read again.
                while (1 == 1)
                {
                    // Sent first; its reply carries the firmware and type fields parsed below.
                    serialPort1.WriteLine("#VR" + System.Environment.NewLine);
                    checkit = 0;
                    retryval = 0;
                    checktimer.Enabled = true;
                    // No cap on this wait apart from the tick's rules: "#VR:1" gives 1, "#VR:2" or
                    // the 10-tick limit 2, and "#CT" 100.
                    while (checkit < 1)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (checkit == 1)
                    {
                        // The "#VR" reply is split on commas: field 1 holds the firmware text and
                        // field 3 the type code. A reply with fewer than four fields throws on the
                        // index and the outer catch returns false.
                        string[] splitreading = readingval.Text.Split(',');
                        // Example: a field " FV1.2a " becomes "1.2a" after removing "FV" and
                        // trimming, and the loop below reduces it to "1.2".
                        globalclass.sensorfv = splitreading[1].Replace("FV", "").Trim();
                        string temp = "";
                        // Keeps only dots and decimal digits, in their original order: any other
                        // character makes the conversion throw and the empty catch drops it.
                        for (int l = 0; l < globalclass.sensorfv.Length; l++)
                        {
                            if (globalclass.sensorfv.Substring(l, 1) == ".")
                            {
                                temp += ".";
                            }
                            else
                            {
                                try
                                {
                                    // Converting a one-character string parses it as a number, so
                                    // only "0" to "9" succeed and each digit is written back
                                    // unchanged.
                                    byte b = Convert.ToByte(globalclass.sensorfv.Substring(l, 1));
                                    temp += b.ToString();
                                }
                                catch
                                {
                                }
                            }
                        }                        
                        globalclass.sensorfv = temp;
                        // The type is chosen by the first code found in field 3, in the order
                        // tested here; a field holding none of these codes gives "Unknown", which
                        // later steps treat as a type without probes.
                        if (splitreading[3].Contains("0102"))
                        {
                            globalclass.sensortype = "EL-WiFi-TH";
                        }
                        else if (splitreading[3].Contains("0201"))
                        {
                            globalclass.sensortype = "EL-WiFi-TP";
                        }
                        else if (splitreading[3].Contains("0301"))
                        {
                            globalclass.sensortype = "EL-WiFi-TC";
                        }
                        else if (splitreading[3].Contains("0401"))
                        {
                            globalclass.sensortype = "EL-WiFi-T";
                        }
                        else if (splitreading[3].Contains("0601"))
                        {
                            globalclass.sensortype = "EL-WiFi-T+";
                        }
                        else if (splitreading[3].Contains("0701"))
                        {
                            globalclass.sensortype = "EL-WiFi-TP+";
                        }
                        else if (splitreading[3].Contains("0801"))
                        {
                            globalclass.sensortype = "EL-WiFi-TH+";
                        }
                        else
                        {
                            globalclass.sensortype = "Unknown";
                        }
                        
                        // The box is emptied before each command so the tick's Contains tests only
                        // see the new reply.
                        readingval.Text = "";
                        // Sent with checkit still 1, so the tick's checkit < 3 rule handles it and
                        // sets 3 on "#MR:1" or 4 on "#MR:2".
                        serialPort1.WriteLine("#MR" + System.Environment.NewLine);
                        retryval = 0;
                        checktimer.Enabled = true;
                        while (checkit < 3)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        checktimer.Enabled = false;
                        if (checkit == 3)
                        {
                            // The MAC is all of the box after "#MR:1:" is removed, trimmed;
                            // anything else that arrived with it stays in the value.
                            globalclass.sensormac = readingval.Text.Replace("#MR:1:", "").Trim();
                            readingval.Text = "";
                            // Lists the visible networks; with checkit at 3 the tick's checkit < 5
                            // rule handles the reply, allowing 20 ticks.
                            serialPort1.WriteLine("#SR" + System.Environment.NewLine);
                            retryval = 0;
                            checktimer.Enabled = true;
                            while (checkit < 5)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            // 5 means "#SR:1" was seen; 6 comes from "#SR:2" or the 20-tick limit.
                            if (checkit == 5)
                            {
                                //to display a list of ssids they need sorting before returning
                                ArrayList mylist = new ArrayList();
                                // Each network arrives on its own line as comma fields; empty
                                // lines and the line carrying "#SR" are skipped. Field 1 is the
                                // name, field 2 the signal in dBm and field 3 the security code,
                                // so a line with fewer than four fields throws and the scan
                                // returns false.
                                string[] str = readingval.Text.Split('\n');
                                for (int n = 0; n < str.Length; n++)
                                {
                                    if ((str[n] != ""))
                                    {
                                        if (!str[n].Contains("#SR"))
                                        {
                                            string[] rws = str[n].ToString().Split(',');
                                            // Each entry is "sortkey,name,security,bars,0".
                                            // Example: a line "x,Home,-52,S3" gives getsig2 "48",
                                            // getsec "WPA2" and getsig "5", so the entry is
                                            // "48,Home,WPA2,5,0".
                                            string ship = getsig2(rws[2]) + "," + rws[1].Trim() + "," + getsec(rws[3].Replace('\r', ' ').Trim()) + "," + getsig(rws[2].Trim()) + ",0";
                                            mylist.Add(ship);
                                        }
                                    }
                                }
                                // Only a non-empty list is stored; an empty one makes the scan
                                // return false below even though every reply arrived.
                                if (mylist.Count > 0)
                                {
                                    string[] ynm = new string[mylist.Count];
                                    // Sort compares whole strings, so the two-digit key orders
                                    // entries from weakest to strongest signal; reading the list
                                    // backwards then yields the strongest first. Example: keys
                                    // "21" (-79 dBm) and "48" (-52 dBm) sort as 21, 48, and the
                                    // loop fills slot 0 with the 48 entry.
                                    mylist.Sort();
                                    int c = -1;
                                    // Walks from the end of the sorted list while c counts up from
                                    // 0, so ynm is filled front to back in reverse sort order.
                                    for (int n = mylist.Count - 1; n >= 0; n--)
                                    {
                                        c++;
                                        // Drops the sort key by keeping everything after the first
                                        // comma, so each stored entry reads
                                        // "name,security,bars,0".
                                        ynm[c] = mylist[n].ToString().Substring(mylist[n].ToString().IndexOf(",") + 1);
                                    }
                                    // The array replaces any earlier list held in
                                    // globalclass.networksfound.
                                    globalclass.networksfound = ynm;
                                    // Case-insensitive test for the two type strings that have
                                    // probe details to read with "#TT".
                                    if (globalclass.sensortype.ToUpper() == "EL-WIFI-TP" || globalclass.sensortype.ToUpper() == "EL-WIFI-TP+")
                                    {
                                        readingval.Text = "";
                                        // Sent with checkit at 5, so the tick's checkit < 7 rule
                                        // handles it; that rule expects "#TT" for every type
                                        // except the one tested in the "#GP" branch below.
                                        serialPort1.WriteLine("#TT" + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 7)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        if (checkit == 7)
                                        {
                                            try
                                            {
                                                // A reply "#TT:1:a,b" gives probetype a and noprobes
                                                // b; a missing or non-numeric field throws and the
                                                // catch stores noprobes -1 and probetype 0.
                                                string[] prb = readingval.Text.Replace("#TT:1:", "").Split(',');
                                                globalclass.probetype = Convert.ToInt32(prb[0]);
                                                globalclass.noprobes = Convert.ToInt32(prb[1]);
                                            }
                                            catch
                                            {
                                                globalclass.noprobes = -1;
                                                globalclass.probetype = 0;
                                            }
                                            // The scan succeeds even when the probe fields could
                                            // not be parsed; callers see that case only through
                                            // noprobes being -1.
                                            return true;
                                        }
                                        else if (checkit == 100)
                                        {
                                            // Resync after "#CT" during the probe query; on 101
                                            // the continue below restarts the scan from "#VR", and
                                            // the fourth failed attempt in this call returns
                                            // false.
                                            while (1 == 1)
                                            {
                                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                                retryval = 0;
                                                readingval.Text = "";
                                                checktimer.Interval = 500;
                                                checktimer.Enabled = true;
                                                while (checkit < 101)
                                                {
                                                    System.Windows.Forms.Application.DoEvents();
                                                }
                                                checktimer.Enabled = false;
                                                if (checkit == 101)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    if (retrycnt >= 3)
                                                    {
                                                        retrycnt = 0;
                                                        return false;
                                                    }
                                                    else
                                                    {
                                                        retrycnt++;
                                                    }
                                                    checkit = 100;
                                                }
                                            }
                                            // Jumps to the top of the outer loop and resends
                                            // "#VR".
                                            continue;
                                        }
                                        else
                                        {
                                            // Any other result, such as 8 from "#TT:2", the
                                            // 20-tick limit or a cancel value, still returns true,
                                            // only with noprobes -1 and probetype 0.
                                            globalclass.noprobes = -1;
                                            globalclass.probetype = 0;
                                            return true;
                                        }
                                    }
                                    else if (globalclass.sensortype == "EL-WiFi-TC")
                                    {
                                        readingval.Text = "";
                                        // Takes the place of "#TT" for this type, again with
                                        // checkit at 5 and the 20-tick limit.
                                        serialPort1.WriteLine("#GP" + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 7)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        if (checkit == 7)
                                        {
                                            try
                                            {
                                                // Only field 0 is read, as probetype; noprobes is
                                                // set to 0 for this type on success.
                                                string[] prb = readingval.Text.Replace("#GP:1:", "").Split(',');
                                                globalclass.probetype = Convert.ToInt32(prb[0]);
                                                globalclass.noprobes = 0;
                                            }
                                            catch
                                            {
                                                globalclass.noprobes = -1;
                                                globalclass.probetype = 0;
                                            }
                                            return true;
                                        }
                                        else if (checkit == 100)
                                        {
                                            // Resync during "#GP"; success restarts the scan from
                                            // "#VR", and the shared retrycnt decides when to give
                                            // up.
                                            while (1 == 1)
                                            {
                                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                                retryval = 0;
                                                readingval.Text = "";
                                                checktimer.Interval = 500;
                                                checktimer.Enabled = true;
                                                while (checkit < 101)
                                                {
                                                    System.Windows.Forms.Application.DoEvents();
                                                }
                                                checktimer.Enabled = false;
                                                if (checkit == 101)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    if (retrycnt >= 3)
                                                    {
                                                        retrycnt = 0;
                                                        return false;
                                                    }
                                                    else
                                                    {
                                                        retrycnt++;
                                                    }
                                                    checkit = 100;
                                                }
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // As for "#TT": an error reply, the limit or a cancel
                                            // still returns true with the probe fields marked
                                            // unknown.
                                            globalclass.noprobes = -1;
                                            globalclass.probetype = 0;
                                            return true;
                                        }
                                    }
                                    // Types other than those tested above need no probe query and
                                    // succeed once the network list is stored.
                                    return true;
                                }
                                else
                                {
                                    // An empty network list fails the scan.
                                    return false;
                                }
                            }
                            else if (checkit == 100)
                            {
                                // Resync during "#SR"; on success the scan starts again from
                                // "#VR".
                                while (1 == 1)
                                {
                                    if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                    serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                    retryval = 0;
                                    readingval.Text = "";
                                    checktimer.Interval = 500;
                                    checktimer.Enabled = true;
                                    while (checkit < 101)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;
                                    if (checkit == 101)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        if (retrycnt >= 3)
                                        {
                                            retrycnt = 0;
                                            return false;
                                        }
                                        else
                                        {
                                            retrycnt++;
                                        }
                                        checkit = 100;
                                    }
                                }
                                continue;
                            }
                            // Reached on 6 ("#SR:2" or the 20-tick limit) or a cancel value.
                            return false;
                        }
                        else if (checkit == 100)
                        {
                            // Resync during "#MR"; on success the scan starts again from "#VR".
                            while (1 == 1)
                            {
                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                retryval = 0;
                                readingval.Text = "";
                                checktimer.Interval = 500;
                                checktimer.Enabled = true;
                                while (checkit < 101)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 101)
                                {
                                    break;
                                }
                                else
                                {                                    
                                    if (retrycnt >= 3)
                                    {
                                        retrycnt = 0;
                                        return false;
                                    }
                                    else
                                    {
                                        retrycnt++;
                                    }
                                    checkit = 100;
                                }
                            }
                            continue;
                        }
                        // Reached on 4 ("#MR:2" or the 10-tick limit) or a cancel value.
                        return false;
                    }
                    else if (checkit == 100)
                    {
                        // Resync during "#VR" itself.
                        while (1 == 1)
                        {
                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                            retryval = 0;
                            readingval.Text = "";
                            checktimer.Interval = 500;
                            checktimer.Enabled = true;
                            while (checkit < 101)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 101)
                            {
                                break;
                            }
                            else
                            {                                
                                if (retrycnt >= 3)
                                {
                                    retrycnt = 0;
                                    return false;
                                }
                                else
                                {
                                    retrycnt++;
                                }
                                checkit = 100;
                            }
                        }
                        continue;
                    }
                    // Reached on 2 ("#VR:2" or the 10-tick limit) or a cancel value.
                    return false;
                }
            }
            catch
            {
                // Any exception, such as writing to a port that is not open or indexing past the
                // end of a short reply, becomes false.
                return false;
            }
        }
        
        /// <summary>
        /// Sends the network settings held in globalclass, optionally followed by a key, then asks
        /// the sensor for the address it was given and checks it against this PC's network. Returns
        /// true only on a match; on a mismatch or a missing address it leaves a message in
        /// globalclass.extranet for the caller. The secure box decides whether a key command is
        /// sent, and password is sent as given.
        /// </summary>
        public bool runNetworkTest(CheckBox secure, string password, string keyno)
        {
            //sets wifi settings with ssid from given list or manual.
            //if no password ignore it
            //if successful then confirm IP received by asking for it
            //if matching then return true
            //else return false
            globalclass.extranet = "";
            // Cleared at the start so only this call's failure text can be left in
            // globalclass.extranet.
            readingval.Text = "";
            // Mode 3 uses longer limits: 60 ticks (about 30 s) for most steps, 90 for "#AN" and
            // 100 (about 50 s) for the key command.
            whatdoin = 3;
            // Shared by every resync in this call and never reset after a success, so the fourth
            // failed "#AK" attempt overall returns false.
            int retrycnt = 0;
            // Counts how often the host address is replaced further down.
            int newip = 0;
            try
            {

                while (1 == 1)
                {
                    // Built on every pass so a host address corrected further down goes into the
                    // resent command. The field order is ssid, an empty field, channel, host IP,
                    // sensor IP and subnet, followed by three fixed values.
                    string tosend = "#PS=" + globalclass.ssid + ",," + globalclass.channel + "," + globalclass.hostip + "," + globalclass.sensorip + "," + globalclass.subnet + ",8010,1024,1" + System.Environment.NewLine;
                    serialPort1.WriteLine(tosend);
                    // Reset after the write; no tick can run before the wait below because ticks
                    // only fire inside DoEvents.
                    checkit = 0;
                    retryval = 0;
                    checktimer.Enabled = true;
                    while (checkit < 1)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    checktimer.Enabled = false;
                    // 1 means "#PS:1"; 2 comes from "#PS:2" or the 60-tick limit.
                    if (checkit == 1)
                    {
                        // Buffers and box are emptied between steps so text from the previous
                        // reply cannot match the next one.
                        serialPort1.DiscardInBuffer();
                        serialPort1.DiscardOutBuffer();
                        // A null Text leaves an empty string in the TextBox, so the tick's
                        // Contains calls read an empty box.
                        readingval.Text = null;
                        retryval = 0;
                        // Starting at 3 passes over the tick's checkit < 3 rule (the "#DA" test),
                        // so this wait looks only for "#PK:1" (5) or "#PK:2" (6).
                        checkit = 3;
                        serialPort1.WriteLine("#PK" + System.Environment.NewLine);
                        checktimer.Enabled = true;
                        while (checkit < 5)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        if (checkit == 5)
                        {
                            // An unchecked box skips the key command and jumps to the address
                            // query after this block.
                            if (secure.Checked)
                            {
                                serialPort1.DiscardInBuffer();
                                serialPort1.DiscardOutBuffer();
                                readingval.Text = null;
                                retryval = 0;
                                // The key command and the prefix the tick will look for come from
                                // globalclass.security, compared case-insensitively. Example:
                                // "WPA2" sends "#S3=" plus the password and waits for "#S3:1". For
                                // any other value nothing is written and lookfor keeps what it
                                // held before, so the wait ends on the 100-tick limit, a resync or
                                // a cancel.
                                if (globalclass.security.ToLower() == "wep")
                                {
                                    serialPort1.WriteLine("#S1=1," + password + System.Environment.NewLine);
                                    lookfor = "#S1:";
                                }
                                else if (globalclass.security.ToLower() == "wpa2")
                                {
                                    serialPort1.WriteLine("#S3=" + password + System.Environment.NewLine);
                                    lookfor = "#S3:";
                                }
                                else if (globalclass.security.ToLower() == "wpa")
                                {
                                    serialPort1.WriteLine("#S2=" + password + System.Environment.NewLine);
                                    lookfor = "#S2:";
                                }
                                // checkit is still 5, so the tick's checkit < 7 rule tests lookfor
                                // + "1" and lookfor + "2" with its 100-tick limit.
                                checktimer.Enabled = true;
                                while (checkit < 7)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                // 7 means the key was accepted; 8 comes from the error reply or
                                // the limit.
                                if (checkit == 7)
                                {
                                    serialPort1.DiscardInBuffer();
                                    serialPort1.DiscardOutBuffer();
                                    readingval.Text = null;
                                    retryval = 0;
                                    // A second "#PK" after the key; checkit is 7, so the tick's
                                    // checkit < 9 rule sets 9 on "#PK:1" and 10 on "#PK:2" or the
                                    // limit.
                                    serialPort1.WriteLine("#PK" + System.Environment.NewLine);
                                    checktimer.Enabled = true;
                                    while (checkit < 9)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;
                                    if (checkit == 9)
                                    {
                                        serialPort1.DiscardInBuffer();
                                        serialPort1.DiscardOutBuffer();
                                        readingval.Text = null;
                                        retryval = 0;
                                        // Jumping to 11 passes over the checkit < 11 rule that
                                        // tests "#DA", so only "#AN" replies count: "#AN:1" gives
                                        // 13 and "#AN:2" or 90 ticks gives 14.
                                        checkit = 11;
                                        serialPort1.WriteLine("#AN" + System.Environment.NewLine);
                                        checktimer.Enabled = true;
                                        while (checkit < 13)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        if (checkit == 13)
                                        {
                                            string tcvf = readingval.Text.Replace("#AN:1", "").Replace(":", "");
                                            if ((tcvf != null) && (tcvf != ""))
                                            {
                                                // Split into octets; fewer than four parts fails the
                                                // check inside the loop below.
                                                string[] checkipaddie = tcvf.Split('.');
                                                ArrayList ipaddielist = new ArrayList();
                                                ArrayList subnetlist = new ArrayList();
                                                // Collects the IPv4 address and mask of each adapter
                                                // whose status is Up, keeping the two lists
                                                // index-aligned so address n pairs with mask n.
                                                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                                                foreach (NetworkInterface adapter in nics)
                                                {
                                                    if (adapter.OperationalStatus == OperationalStatus.Up)
                                                    {
                                                        IPInterfaceProperties ipProps = adapter.GetIPProperties();
                                                        string aipadd = "";
                                                        foreach (UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                                                        {
                                                            if ((ip.IPv4Mask != null) && (ip.IPv4Mask.ToString() != "0.0.0.0"))
                                                            {
                                                                string[] ipaddie = ip.Address.ToString().Split('.');
                                                                aipadd = Convert.ToInt32(ipaddie[0]).ToString("D3") + "." + Convert.ToInt32(ipaddie[1]).ToString("D3") + "." + Convert.ToInt32(ipaddie[2]).ToString("D3") + "." + Convert.ToInt32(ipaddie[3]).ToString("D3");
                                                                ipaddielist.Add(aipadd);
                                                                ipaddie = ip.IPv4Mask.ToString().Split('.');
                                                                aipadd = Convert.ToInt32(ipaddie[0]).ToString("D3") + "." + Convert.ToInt32(ipaddie[1]).ToString("D3") + "." + Convert.ToInt32(ipaddie[2]).ToString("D3") + "." + Convert.ToInt32(ipaddie[3]).ToString("D3");
                                                                subnetlist.Add(aipadd);
                                                            }
                                                        }
                                                    }
                                                }
                                                bool doesit = false;
                                                bool newhost = false;
                                                // Checks PC addresses in adapter order and stops at
                                                // the first one on the sensor's network.
                                                for (int n = 0; n < ipaddielist.Count; n++)
                                                {
                                                    string[] comparewith = ipaddielist[n].ToString().Split('.');
                                                    // An address that does not split into four parts
                                                    // ends the test with false and no message in
                                                    // extranet.
                                                    if ((checkipaddie.Length < 4) || (comparewith.Length < 4))
                                                    {
                                                        return false;
                                                    }
                                                    string[] subnetcompare = subnetlist[n].ToString().Split('.');
                                                    bool subok = true;
                                                    if ((Convert.ToInt16(subnetcompare[0]) == 255) && (Convert.ToInt16(checkipaddie[0]) != Convert.ToInt16(comparewith[0])))
                                                    {
                                                        subok = false;
                                                    }
                                                    if ((Convert.ToInt16(subnetcompare[1]) == 255) && (Convert.ToInt16(checkipaddie[1]) != Convert.ToInt16(comparewith[1])))
                                                    {
                                                        subok = false;
                                                    }
                                                    if ((Convert.ToInt16(subnetcompare[2]) == 255) && (Convert.ToInt16(checkipaddie[2]) != Convert.ToInt16(comparewith[2])))
                                                    {
                                                        subok = false;
                                                    }
                                                    if (subok)
                                                    {
                                                        doesit = true;
                                                        if (ipaddielist[n].ToString() != globalclass.hostip)
                                                        {
                                                            newip++;
                                                            globalclass.hostip = ipaddielist[n].ToString();
                                                            globalclass.subnet = subnetlist[n].ToString();
                                                            doesit = false;
                                                            newhost = true;
                                                            break;

                                                        }
                                                        else
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                // Jumps back to the top so "#PS" goes out again with
                                                // the new host address and subnet.
                                                if (newhost)
                                                {
                                                    //the PC is on that network with another address, send the settings again
                                                    continue;
                                                }
                                                // No adapter shares the sensor's network, or none
                                                // was listed: the message shows both addresses for
                                                // the caller to display.
                                                if (!doesit)
                                                {
                                                    globalclass.extranet = "\nThe " + Config.sensorname + " and PC are not connected to the same router, please check and try again " + tcvf + " <> " + globalclass.hostip;
                                                    return false;
                                                }
                                                else
                                                {
                                                    return true;
                                                }
                                            }
                                            else
                                            {
                                                // An empty address after the prefix is removed means
                                                // the sensor reported none.
                                                globalclass.extranet = "\nThe " + Config.sensorname + " was not assigned an IP address, please enable DHCP on the router";
                                                return false;
                                            }
                                        }
                                        // Reached on 14 ("#AN:2" or the 90-tick limit) or a cancel
                                        // value.
                                        return false;
                                    }
                                    else if (checkit == 100)
                                    {
                                        // Resync during the second "#PK"; success resends
                                        // everything from "#PS" and the fourth failed attempt
                                        // overall returns false.
                                        while (1 == 1)
                                        {
                                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                            retryval = 0;
                                            readingval.Text = "";
                                            checktimer.Interval = 500;
                                            checktimer.Enabled = true;
                                            while (checkit < 101)
                                            {
                                                System.Windows.Forms.Application.DoEvents();
                                            }
                                            checktimer.Enabled = false;
                                            if (checkit == 101)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                if (retrycnt >= 3)
                                                {
                                                    retrycnt = 0;
                                                    return false;
                                                }
                                                else
                                                {
                                                    retrycnt++;
                                                }
                                                checkit = 100;
                                            }
                                        }
                                        continue;
                                    }
                                    // Reached when the second "#PK" reports an error, runs out of
                                    // ticks or is cancelled.
                                    return false;
                                }
                                else if (checkit == 100)
                                {
                                    // Resync during the key command; success sends the whole
                                    // sequence again, starting with "#PS".
                                    while (1 == 1)
                                    {
                                        if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                        serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                        retryval = 0;
                                        readingval.Text = "";
                                        checktimer.Interval = 500;
                                        checktimer.Enabled = true;
                                        while (checkit < 101)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        if (checkit == 101)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            if (retrycnt >= 3)
                                            {
                                                retrycnt = 0;
                                                return false;
                                            }
                                            else
                                            {
                                                retrycnt++;
                                            }
                                            checkit = 100;
                                        }
                                    }
                                    continue;
                                }
                                // Reached when the key command reports an error, runs out of ticks
                                // or is cancelled.
                                return false;
                            }
                            // Reached only when the secure box is unchecked, since every path
                            // inside the key branch returns or continues.
                            serialPort1.DiscardInBuffer();
                            serialPort1.DiscardOutBuffer();
                            readingval.Text = null;
                            retryval = 0;
                            checkit = 11;
                            serialPort1.WriteLine("#AN" + System.Environment.NewLine);
                            checktimer.Enabled = true;
                            while (checkit < 13)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 13)
                            {
                                // Same cleanup as on the key path, with "\r\n" removed as well.
                                string tcvf = readingval.Text.Replace("#AN:1", "").Replace(":", "").Replace("\r\n", "");
                                if ((tcvf != null) && (tcvf != ""))
                                {
                                    string[] checkipaddie = tcvf.Split('.');
                                    string[] hostsplit = globalclass.hostip.Split('.');
                                    // Either address not splitting into four parts ends the test
                                    // with false and no message.
                                    if ((checkipaddie.Length < 4) || (hostsplit.Length < 4))
                                    {
                                        return false;
                                    }
                                    if ((Convert.ToInt16(checkipaddie[0]) != Convert.ToInt16(hostsplit[0])) || (Convert.ToInt16(checkipaddie[1]) != Convert.ToInt16(hostsplit[1])) || (Convert.ToInt16(checkipaddie[2]) != Convert.ToInt16(hostsplit[2])))
                                    {
                                        globalclass.extranet = "\nThe " + Config.sensorname + " and PC are not connected to the same router, please check and try again " + tcvf + " <> " + globalclass.hostip;
                                        return false;
                                    }
                                    // The last octet is never compared, so any host on the same
                                    // first three octets counts as a match.
                                    return true;
                                }
                                else
                                {
                                    globalclass.extranet = "\nThe " + Config.sensorname + " was not assigned an IP address, please enable DHCP on the router";
                                    return false;
                                }
                            }
                            else if (checkit == 100)
                            {
                                // Resync during "#AN"; on success the sequence restarts from
                                // "#PS".
                                while (1 == 1)
                                {
                                    if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                    serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                    retryval = 0;
                                    readingval.Text = "";
                                    checktimer.Interval = 500;
                                    checktimer.Enabled = true;
                                    while (checkit < 101)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;
                                    if (checkit == 101)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        if (retrycnt >= 3)
                                        {
                                            retrycnt = 0;
                                            return false;
                                        }
                                        else
                                        {
                                            retrycnt++;
                                        }
                                        checkit = 100;
                                    }
                                }
                                continue;
                            }
                            // Reached on 14 ("#AN:2" or the limit) or a cancel value.
                            return false;
                        }
                        else if (checkit == 100)
                        {
                            // Resync during the first "#PK"; on success "#PS" is sent again.
                            while (1 == 1)
                            {
                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                retryval = 0;
                                readingval.Text = "";
                                checktimer.Interval = 500;
                                checktimer.Enabled = true;
                                while (checkit < 101)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 101)
                                {
                                    break;
                                }
                                else
                                {
                                    if (retrycnt >= 3)
                                    {
                                        retrycnt = 0;
                                        return false;
                                    }
                                    else
                                    {
                                        retrycnt++;
                                    }
                                    checkit = 100;
                                }
                            }
                            continue;
                        }
                        // Reached on 6 ("#PK:2" or the limit) or a cancel value.
                        return false;
                    }
                    else if (checkit == 100)
                    {
                        // Resync during "#PS" itself.
                        while (1 == 1)
                        {
                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                            retryval = 0;
                            readingval.Text = "";
                            checktimer.Interval = 500;
                            checktimer.Enabled = true;
                            while (checkit < 101)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 101)
                            {
                                break;
                            }
                            else
                            {
                                if (retrycnt >= 3)
                                {
                                    retrycnt = 0;
                                    return false;
                                }
                                else
                                {
                                    retrycnt++;
                                }
                                checkit = 100;
                            }
                        }
                        continue;
                    }
                    // Reached on 2 ("#PS:2" or the 60-tick limit) or a cancel value.
                    return false;
                }
            }
            catch
            {
                // Any exception, including a failed number parse while comparing addresses,
                // becomes false.
                return false;
            }
        }

        /// <summary>
        /// Reads the sensor's stored settings with "#SG" and copies them into globalclass,
        /// converting the temperature limits with ctof when tempunit is 0. For the type compared
        /// further down it also reads the alarm delay with "#AG=1" and a value kept as audit with
        /// "#GM". Returns false on an exception, a failed parse of a required field, an error
        /// reply, a tick limit or a cancel.
        /// </summary>
        public bool getSensorSettings()
        {
            //asks the sensor for its settings and saves them to the global class to be displayed in the set up wizard
            //returns true if no errors halt it
            readingval.Text = "";
            // Mode 4 uses 10-tick limits (about 5 s), and its later tick rules test checkit == 1
            // and == 3 exactly, so each later step sets checkit itself before sending.
            whatdoin = 4;
            // Shared by every resync in this call; the fourth failed "#AK" attempt overall returns
            // false.
            int retrycnt = 0;

            
            try
            {
                while (1 == 1)
                {
                    // Asks for the stored settings; a resync brings control back here to ask
                    // again.
                    serialPort1.WriteLine("#SG" + System.Environment.NewLine);
                    checkit = 0;
                    retryval = 0;
                    checktimer.Enabled = true;
                    while (checkit < 1)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    checktimer.Enabled = false;
                    if (checkit == 1)
                    {
                        // Drops anything before "#SG:1" and then the "#SG:1:" prefix itself, so
                        // stray text that came before the reply is not parsed.
                        readingval.Text = readingval.Text.Substring(readingval.Text.IndexOf("#SG:1")).Replace("#SG:1:", "").Trim();
                        // Fields are used by position as listed below. Fields 0 to 4 must parse,
                        // and 5 and 6 as well for types with humidity, or the outer catch returns
                        // false.
                        string[] newtempmax = readingval.Text.Split(',');
                        //0 name
                        //1 sample rate
                        //2 no of readings
                        //3 max temp
                        //4 min temp
                        //5 max humid
                        //6 min humid
                        //7 max temp alarm
                        //8 min temp alarm
                        //9 max humid alarm
                        //10 min humid alarm
                        //11 temp scale
                        //12hold alarms
                        globalclass.sensorname = newtempmax[0].Trim();
                        // Parsed with the current culture, unlike the decimal limits below.
                        globalclass.sampleperiod = Convert.ToInt32(newtempmax[1].Trim());
                        globalclass.nosamples = Convert.ToInt32(newtempmax[2].Trim());
                        // A count of 0 is stored as 1, so globalclass.nosamples is at least 1
                        // whenever this step succeeds.
                        if (globalclass.nosamples == 0)
                        {
                            globalclass.nosamples = 1;
                        }
                        // For the type strings listed here the humidity limits are set to 0
                        // instead of read, so fields 5 and 6 are not used for them.
                        if (globalclass.sensortype.Contains("EL-WiFi-TP") || globalclass.sensortype == "EL-WiFi-T" || globalclass.sensortype == "EL-WiFi-T+" || globalclass.sensortype == "EL-WiFi-TC")
                        {
                            globalclass.humidmax = 0;
                            globalclass.humidmin = 0;
                        }
                        else
                        {
                            // Parsed with the invariant culture so a '.' decimal point reads the
                            // same under any Windows locale: "65.5" gives 65.5 even where ',' is
                            // the decimal separator.
                            globalclass.humidmax = Convert.ToSingle(newtempmax[5].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                            globalclass.humidmin = Convert.ToSingle(newtempmax[6].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        // A missing field stops this block where it occurs and every global after
                        // that point keeps its earlier value. Example: a reply with 11 fields sets
                        // all four alarms, then throws on field 11, so tempunit and both hold
                        // values stay as an earlier call left them.
                        try
                        {
                            globalclass.tempmaxalarm = Convert.ToInt32(newtempmax[7].Trim());
                            globalclass.tempminalarm = Convert.ToInt32(newtempmax[8].Trim());
                            if (globalclass.sensortype.Contains("EL-WiFi-TP") || globalclass.sensortype == "EL-WiFi-T" || globalclass.sensortype == "EL-WiFi-T+" || globalclass.sensortype == "EL-WiFi-TC")
                            {
                                globalclass.humidmaxalarm = 0;
                                globalclass.humidminalarm = 0;
                            }
                            else
                            {
                                globalclass.humidmaxalarm = Convert.ToInt32(newtempmax[9].Trim());
                                globalclass.humidminalarm = Convert.ToInt32(newtempmax[10].Trim());
                            }
                            globalclass.tempunit = Convert.ToInt32(newtempmax[11].Trim());
                            globalclass.tempalarmhold = Convert.ToInt32(newtempmax[12].Trim());
                            // Field 12 feeds both hold settings.
                            globalclass.humidalarmhold = Convert.ToInt32(newtempmax[12].Trim());
                        }
                        catch
                        { }// will mean a backwards compatible sensor                    
                        // tempunit 0 means the limits are stored after ctof converts them to
                        // Fahrenheit; any other value stores them unchanged. Example: a maximum of
                        // 25 is stored as 77. If the block above failed before field 11, tempunit
                        // is whatever an earlier call left.
                        if (globalclass.tempunit == 0)
                        {
                            globalclass.tempmax = Convert.ToDouble(ctof(Convert.ToDouble(newtempmax[3].Trim(), System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
                            globalclass.tempmin = Convert.ToDouble(ctof(Convert.ToDouble(newtempmax[4].Trim(), System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            globalclass.tempmax = Convert.ToDouble(newtempmax[3].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                            globalclass.tempmin = Convert.ToDouble(newtempmax[4].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        // Exact comparison; only this type needs the two extra reads below.
                        if (globalclass.sensortype == "EL-WiFi-TC")
                        {
                            readingval.Text = "";
                            // checkit is set to 1 after writing, matching the tick's checkit == 1
                            // rule that sets 3 on "#AG:1" and 4 on "#AG:2" or the limit.
                            serialPort1.WriteLine("#AG=1" + System.Environment.NewLine);
                            checkit = 1;
                            retryval = 0;
                            checktimer.Enabled = true;
                            while (checkit < 3)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            // 3 means "#AG:1"; 4, 100 and cancel values are handled below.
                            if (checkit == 3)
                            {
                                // Keeps the text from "#AG:1" on, removes the prefix, and reads
                                // field 4 as the alarm delay; a missing or non-numeric field
                                // stores 0.
                                readingval.Text = readingval.Text.Substring(readingval.Text.IndexOf("#AG:1")).Replace("#AG:1:", "").Trim();
                                newtempmax = readingval.Text.Split(',');
                                try { globalclass.alarmdelay = Convert.ToInt32(newtempmax[4]); }
                                catch { globalclass.alarmdelay = 0; }
                                readingval.Text = "";
                                serialPort1.WriteLine("#GM" + System.Environment.NewLine);
                                // 3 selects the tick rule for "#GM": "#GM:1" gives 5 and "#GM:2"
                                // or the limit 6.
                                checkit = 3;
                                retryval = 0;
                                checktimer.Enabled = true;
                                while (checkit < 5)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 5)
                                {
                                    readingval.Text = readingval.Text.Substring(readingval.Text.IndexOf("#GM:1")).Replace("#GM:1:", "").Trim();
                                    // Everything after the prefix must parse as a byte (0 to 255);
                                    // otherwise audit is stored as 0, and the call still succeeds.
                                    try { globalclass.audit = Convert.ToByte(readingval.Text); }
                                    catch { globalclass.audit = 0; }
                                    return true;
                                }
                                else if (checkit == 100)
                                {
                                    // Resync during "#GM"; on 101 the continue restarts from
                                    // "#SG", so every field is read again.
                                    while (1 == 1)
                                    {
                                        if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                        serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                        retryval = 0;
                                        readingval.Text = "";
                                        checktimer.Interval = 500;
                                        checktimer.Enabled = true;
                                        while (checkit < 101)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        if (checkit == 101)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            if (retrycnt >= 3)
                                            {
                                                retrycnt = 0;
                                                return false;
                                            }
                                            else
                                            {
                                                retrycnt++;
                                            }
                                            checkit = 100;
                                        }
                                    }
                                    continue;
                                }
                                // Reached on 6 ("#GM:2" or the limit) or a cancel value.
                                return false;
                            }
                            else if (checkit == 100)
                            {
                                // Resync during "#AG"; on success the call restarts from "#SG".
                                while (1 == 1)
                                {
                                    if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                    serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                    retryval = 0;
                                    readingval.Text = "";
                                    checktimer.Interval = 500;
                                    checktimer.Enabled = true;
                                    while (checkit < 101)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;
                                    if (checkit == 101)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        if (retrycnt >= 3)
                                        {
                                            retrycnt = 0;
                                            return false;
                                        }
                                        else
                                        {
                                            retrycnt++;
                                        }
                                        checkit = 100;
                                    }
                                }
                                continue;
                            }
                            // Reached on 4 ("#AG:2" or the limit) or a cancel value.
                            return false;
                        }
                        // Types other than the one tested above finish here after "#SG".
                        return true;
                    }
                    else if (checkit == 100)
                    {
                        // Resync during "#SG" itself.
                        while (1 == 1)
                        {
                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                            retryval = 0;
                            readingval.Text = "";
                            checktimer.Interval = 500;
                            checktimer.Enabled = true;
                            while (checkit < 101)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 101)
                            {
                                break;
                            }
                            else
                            {
                                if (retrycnt >= 3)
                                {
                                    retrycnt = 0;
                                    return false;
                                }
                                else
                                {
                                    retrycnt++;
                                }
                                checkit = 100;
                            }
                        }
                        continue;
                    }
                    // Reached on 2 ("#SG:2" or the limit) or a cancel value.
                    return false;
                }
            }
            catch
            {
                // Any exception, such as a short field list or a failed number parse, becomes
                // false.
                return false;
            }
        }
        
        /// <summary>
        /// Finishes setting up the sensor and records it in the sensors table. With retry "1" it
        /// only reads the MAC, sends the current time and checks the connection before saving; with
        /// any other value it first sends paramstring in "#SC", answers a "#GT" query with "#ST",
        /// writes extra settings for some types, sends "#SK" and then follows the same save steps.
        /// The result is returnvalue, which turns true only after the sensor id is found and the
        /// data-file call succeeds; serial failures return false and database failures show a
        /// message box.
        /// </summary>
        public bool runFinalSave(string retry, string paramstring)
        {
            readingval.Text = "";
            // Mode 5: the tick rules here match exact checkit values, so each step sets checkit to
            // the value its reply rule expects before sending.
            whatdoin = 5;
            // Counts "#TC" retries on the retry path and ends the "#TC" loop on the other path; it
            // is never reset in this call.
            int retrycnt = 0;
            // Set true only inside the database steps; every path that returns before them returns
            // false directly.
            bool returnvalue = false;
            try
            {
                // Any value other than exactly "1" takes the full settings path in the else
                // branch.
                if (retry == "1")
                {
                    while (1 == 1)
                    {
                        // 3 selects the tick rule for "#MR": "#MR:1" gives 5, "#MR:2" or the limit
                        // 6, and any other text containing "#MR" gives 100.
                        checkit = 3;                        
                        readingval.Text = "";
                        readingval.Text = "";
                        serialPort1.WriteLine("#MR" + System.Environment.NewLine);
                        retryval = 0;
                        checktimer.Enabled = true;
                        while (checkit < 5)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        checktimer.Enabled = false;
                        if (checkit == 5)
                        {
                            // Keeps the text from "#MR:1" on and removes the prefix, so noise that
                            // came before the reply is dropped.
                            readingval.Text = readingval.Text.Substring(readingval.Text.IndexOf("#MR:1")).Replace("#MR:1:", "").Trim();
                            globalclass.macaddress = readingval.Text;
                            // The same MAC is kept in both globals.
                            globalclass.testmacaddress = globalclass.macaddress;
                            //now test to see what sensorno to assign
                            int newsensorno = 0;
                            bool itexists = false;

                            // OleDb uses positional ? markers: the name given to AddWithValue is
                            // ignored and only the order in which parameters are added matters.
                            System.Data.OleDb.OleDbCommand dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT count(*) from sensors where macaddress = ?", globalclass.dbconn);
                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                            // An existing row for this MAC keeps its sensorno; otherwise the
                            // number after the current maximum is used, or 1 for an empty table.
                            // Example: a maximum sensorno of 7 gives 8.
                            if (Convert.ToInt32(dbWindowsCmd.ExecuteScalar()) > 0)
                            {
                                dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT sensorno from sensors where macaddress = ?", globalclass.dbconn);
                                dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                newsensorno = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                itexists = true;
                            }
                            else
                            {
                                dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT max(sensorno) from sensors", globalclass.dbconn);
                                // max() over no rows gives DBNull rather than a number, so that
                                // case is tested before converting.
                                if (dbWindowsCmd.ExecuteScalar() != DBNull.Value)
                                {
                                    newsensorno = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                }
                                else
                                {
                                    newsensorno = 0;
                                }
                                newsensorno++;
                            }
                            dbWindowsCmd.Dispose();
                            // Seconds from this reference to the local DateTime.Now, with no
                            // conversion to UTC; Convert.ToInt32 rounds the fraction to whole
                            // seconds.
                            DateTime reference = new DateTime(1970, 1, 1, 0, 0, 0);
                            DateTime v = DateTime.Now;
                            TimeSpan sp = v.Subtract(reference);
                            int nowuint = Convert.ToInt32(sp.TotalSeconds);
                            readingval.Text = "";
                            // Sent with checkit 5: "#TS:1" gives 7, "#TS:2" 8 and "#CT" 100.
                            serialPort1.WriteLine("#TS=" + nowuint + System.Environment.NewLine);
                            retryval = 0;
                            checktimer.Enabled = true;
                            while (checkit < 7)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 7)
                            {
                                // Sends "#TC" and handles its reply. An error reply, "#TC:3", the
                                // limit or a cancel only counts a retry, so "#TC" goes out at most
                                // three times; retrycnt is not reset when the outer loop restarts
                                // after a resync, which leaves fewer tries.
                                do
                                {
                                    // 7 selects the tick rule for "#TC", which allows 30 ticks
                                    // (about 15 s): "#TC:1" gives 9, "#TC:2" or the limit 10,
                                    // "#TC:3" 150.
                                    checkit = 7;
                                    readingval.Text = "";
                                    serialPort1.WriteLine("#TC" + System.Environment.NewLine);
                                    retryval = 0;
                                    checktimer.Enabled = true;
                                    while (checkit < 9)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;

                                    if (checkit == 9)
                                    {
                                        checkit = 11;
                                        // An existing row is updated in place; a MAC not yet in
                                        // the table gets a new row.
                                        if (itexists)
                                        {
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT sensorid from sensors where macaddress = ?", globalclass.dbconn);
                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                            // Without a sensorid the data file step is skipped and
                                            // returnvalue stays false, though the update below
                                            // still runs.
                                            if (dbWindowsCmd.ExecuteScalar() != DBNull.Value)
                                            {
                                                int newsensorid = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                                dbWindowsCmd.Dispose();
                                                returnvalue = true;
                                                // createCSV is called with the id found before the
                                                // row is updated; a false result shows a message and
                                                // makes the call return false, while the update
                                                // still runs.
                                                if (!globalclass.createCSV(newsensorid, false, true, true))
                                                {
                                                    System.Windows.Forms.MessageBox.Show("Error creating data file");
                                                    returnvalue = false;
                                                }
                                            }
                                            // The parameters below have to be added in the same
                                            // order as the ? markers here, ending with the MAC for
                                            // the WHERE clause. dateadded and updated are set
                                            // inside the SQL, and a null sensorip, ssid,
                                            // sensortype or sensorfv is stored as an empty string.
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("UPDATE sensors set sensorname = ?, tempunit = ?, ipaddress = ?, dateadded = now(), sampleperiod = ?, oldsampleperiod = ?, nosamples = ?, tempminalarm = ?, tempmin = ?, tempmaxalarm = ?, tempmax = ?, humidminalarm = ?, humidmin = ?, humidmaxalarm = ?, humidmax = ?, tempalarmhold = ?, humidalarmhold = ?, updated = 0, ssid = ?, sensortype = ?, firmwareversion = ?, probetype = ?, alarmdelay = ?, audit = ? where macaddress = ?", globalclass.dbconn);
                                            dbWindowsCmd.Parameters.AddWithValue("@sensorname", globalclass.sensorname);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempunit", globalclass.tempunit);
                                            dbWindowsCmd.Parameters.AddWithValue("@ipaddress", globalclass.sensorip ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@sampleperiod", globalclass.sampleperiod);
                                            // sampleperiod fills both the current and the old
                                            // period.
                                            dbWindowsCmd.Parameters.AddWithValue("@oldsampleperiod", globalclass.sampleperiod);
                                            dbWindowsCmd.Parameters.AddWithValue("@nosamples", globalclass.nosamples);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempminalarm", globalclass.tempminalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempmin", globalclass.tempmin);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempmaxalarm", globalclass.tempmaxalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempmax", globalclass.tempmax);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidminalarm", globalclass.humidminalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidmin", globalclass.humidmin);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidmaxalarm", globalclass.humidmaxalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidmax", globalclass.humidmax);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempalarmhold", globalclass.tempalarmhold);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidalarmhold", globalclass.humidalarmhold);
                                            dbWindowsCmd.Parameters.AddWithValue("@ssid", globalclass.ssid ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@sensortype", globalclass.sensortype ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@firmwareversion", globalclass.sensorfv ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@probetype", globalclass.probetype);
                                            dbWindowsCmd.Parameters.AddWithValue("@alarmdelay", globalclass.alarmdelay);
                                            dbWindowsCmd.Parameters.AddWithValue("@audit", globalclass.audit);
                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                            try
                                            {
                                                // A failed update shows the database message and
                                                // makes the call return false.
                                                dbWindowsCmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                                returnvalue = false;
                                            }
                                            // Rows for this MAC are removed from sensorsup after
                                            // the update; a failure here also makes the call
                                            // return false.
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("DELETE from sensorsup where macaddress = ?", globalclass.dbconn);
                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                            try
                                            {
                                                dbWindowsCmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                                returnvalue = false;
                                            }
                                        }
                                        else
                                        {
                                            // The so value is one more than the largest in the
                                            // table, or 1 for an empty table.
                                            int newsonetworks = 0;
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT max(so) from sensors", globalclass.dbconn);
                                            if (dbWindowsCmd.ExecuteScalar() != DBNull.Value)
                                            {
                                                newsonetworks = Convert.ToInt32(dbWindowsCmd.ExecuteScalar()) + 1;
                                            }
                                            else
                                            {
                                                newsonetworks = 1;
                                            }
                                            int newsensorid = -1;
                                            bool dodata = false;
                                            // Same positional rule as the update: 25 ? markers,
                                            // with dateadded set by now() and updated fixed at 0
                                            // inside the SQL, so the parameter list below skips
                                            // those two columns.
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("INSERT INTO sensors(sensorno,macaddress,sensorname,tempunit,ipaddress,dateadded,sampleperiod,oldsampleperiod,nosamples,tempminalarm,tempmin,tempmaxalarm,tempmax,humidminalarm,humidmin,humidmaxalarm,humidmax,tempalarmhold,humidalarmhold,updated,so,ssid,sensortype,firmwareversion,probetype,alarmdelay,audit) VALUES (?,?,?,?,?,now(),?,?,?,?,?,?,?,?,?,?,?,?,?,0,?,?,?,?,?,?,?)", globalclass.dbconn);
                                            dbWindowsCmd.Parameters.AddWithValue("@sensorno", newsensorno);
                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                            dbWindowsCmd.Parameters.AddWithValue("@sensorname", globalclass.sensorname);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempunit", globalclass.tempunit);
                                            dbWindowsCmd.Parameters.AddWithValue("@ipaddress", globalclass.sensorip.ToString());
                                            dbWindowsCmd.Parameters.AddWithValue("@sampleperiod", globalclass.sampleperiod);
                                            dbWindowsCmd.Parameters.AddWithValue("@oldsampleperiod", globalclass.sampleperiod);
                                            dbWindowsCmd.Parameters.AddWithValue("@nosamples", globalclass.nosamples);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempminalarm", globalclass.tempminalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempmin", globalclass.tempmin);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempmaxalarm", globalclass.tempmaxalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempmax", globalclass.tempmax);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidminalarm", globalclass.humidminalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidmin", globalclass.humidmin);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidmaxalarm", globalclass.humidmaxalarm);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidmax", globalclass.humidmax);
                                            dbWindowsCmd.Parameters.AddWithValue("@tempalarmhold", globalclass.tempalarmhold);
                                            dbWindowsCmd.Parameters.AddWithValue("@humidalarmhold", globalclass.humidalarmhold);
                                            dbWindowsCmd.Parameters.AddWithValue("@so", newsonetworks);
                                            dbWindowsCmd.Parameters.AddWithValue("@ssid", globalclass.ssid ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@sensortype", globalclass.sensortype ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@firmwareversion", globalclass.sensorfv ?? "");
                                            dbWindowsCmd.Parameters.AddWithValue("@probetype", globalclass.probetype);
                                            dbWindowsCmd.Parameters.AddWithValue("@alarmdelay", globalclass.alarmdelay);
                                            dbWindowsCmd.Parameters.AddWithValue("@audit", globalclass.audit);
                                            try
                                            {
                                                dbWindowsCmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // The message is kept in debug for the error box
                                                // below, and the flag skips the id lookup.
                                                debug = (ex.Message.ToString());
                                                dodata = true;
                                            }
                                            if (!dodata)
                                            {
                                                // The new row's id is read back as the largest
                                                // sensorid stored for this MAC.
                                                dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT max(sensorid) from sensors where macaddress = ?", globalclass.dbconn);
                                                dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                try
                                                {
                                                    // A failed conversion, such as a DBNull result,
                                                    // marks the lookup as failed.
                                                    newsensorid = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                                }
                                                catch
                                                {
                                                    dodata = true;
                                                }
                                                if (!dodata)
                                                {
                                                    // The data folder is the user's Personal (Documents)
                                                    // folder joined with Config.softwarename; it goes to
                                                    // archiveIt before createData builds the data for
                                                    // the new id.
                                                    string mydir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                                    string myotherdir = System.IO.Path.Combine(mydir, Config.softwarename);

                                                    globalclass.archiveIt(myotherdir, newsensorid);

                                                    if (!globalclass.createData(newsensorid))
                                                    {
                                                        System.Windows.Forms.MessageBox.Show("Error Creating Data File");
                                                    }
                                                    else
                                                    {
                                                        // recreateData is set only when createData reports
                                                        // success, and that is the only way this branch
                                                        // returns true.
                                                        globalclass.recreateData = true;
                                                        returnvalue = true;
                                                    }
                                                }
                                                else
                                                {
                                                    System.Windows.Forms.MessageBox.Show("Error identifying sensor");
                                                }
                                            }
                                            else
                                            {
                                                // The SQL text built here is only shown in the
                                                // message box, with the values written in for
                                                // diagnosis; it is never executed.
                                                System.Windows.Forms.MessageBox.Show("Error saving sensor data" + System.Environment.NewLine + System.Environment.NewLine + "Error Message: " + debug + Environment.NewLine + Environment.NewLine + "INSERT INTO sensors(sensorno,macaddress,sensorname,tempunit,ipaddress,dateadded,sampleperiod,oldsampleperiod,nosamples,tempminalarm,tempmin,tempmaxalarm,tempmax,humidminalarm,humidmin,humidmaxalarm,humidmax,tempalarmhold,humidalarmhold,updated,so,ssid,sensortype,firmwareversion) VALUES (" + newsensorno + ",'" + globalclass.macaddress.ToString() + "','" + globalclass.sensorname.Replace("'", "''") + "'," + globalclass.tempunit + ",'" + globalclass.sensorip.ToString() + "',now()," + globalclass.sampleperiod + "," + globalclass.sampleperiod + "," + globalclass.nosamples + "," + globalclass.tempminalarm + "," + globalclass.tempmin.ToString().Replace(",", ".") + "," + globalclass.tempmaxalarm + "," + globalclass.tempmax.ToString().Replace(",", ".") + "," + globalclass.humidminalarm + "," + globalclass.humidmin + "," + globalclass.humidmaxalarm + "," + globalclass.humidmax + "," + globalclass.tempalarmhold + "," + globalclass.humidalarmhold + ",0," + newsonetworks + ",'" + globalclass.ssid + "','" + globalclass.sensortype + "','" + globalclass.sensorfv + "')");
                                            }
                                            // Removes sensorsup rows for the new id; when the
                                            // insert or the lookup failed, newsensorid is still
                                            // -1.
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("DELETE from sensorsup where sensorid = " + newsensorid.ToString(), globalclass.dbconn);
                                            try
                                            {
                                                dbWindowsCmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                            }
                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("DELETE from sensorsup where sensorid = " + newsensorid.ToString(), globalclass.dbconn);
                                            try
                                            {
                                                dbWindowsCmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                            }
                                        }
                                        // Releases the last command built above.
                                        dbWindowsCmd.Dispose();
                                        // The serial exchange is finished here, so the result
                                        // depends only on the database steps.
                                        return returnvalue;
                                    }
                                    else if (checkit == 100)
                                    {
                                        // Resync after "#CT" during "#TC", with a single "#AK"
                                        // attempt: on 101 the break leaves the do loop and the
                                        // test after it restarts the retry path from "#MR";
                                        // anything else returns false.
                                        if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                        serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                        retryval = 0;
                                        readingval.Text = "";
                                        checktimer.Interval = 500;
                                        checktimer.Enabled = true;
                                        while (checkit < 101)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        if (checkit == 101)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    // Reached for 10, 150 or a cancel value; each counts as one
                                    // "#TC" try.
                                    retrycnt++;
                                }
                                while (retrycnt < 3);
                                // Only a break from a successful resync gets here with 101, so the
                                // retry path runs again from "#MR".
                                if (checkit == 101)
                                {
                                    continue;
                                }
                                // Three unsuccessful "#TC" tries end the call.
                                return false;
                            }
                            else if (checkit == 100)
                            {
                                // Resync during "#TS", with one attempt; success restarts from
                                // "#MR".
                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                retryval = 0;
                                readingval.Text = "";
                                checktimer.Interval = 500;
                                checktimer.Enabled = true;
                                while (checkit < 101)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 101)
                                {
                                    continue;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Reached on 8 ("#TS:2") or a cancel value.
                                return false;
                            }
                        }
                        else if (checkit == 100)
                        {
                            // Resync during "#MR", with one attempt; success sends "#MR" again.
                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                            retryval = 0;
                            readingval.Text = "";
                            checktimer.Interval = 500;
                            checktimer.Enabled = true;
                            while (checkit < 101)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 101)
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Reached on 6 ("#MR:2" or the limit) or a cancel value.
                            return false;
                        }
                    }
                }
                else
                {
                    // Full settings path: sends the settings string first, then steps through the
                    // commands below; each successful resync uses continue to resend "#SC" from
                    // the top.
                    while (1 == 1)
                    {
                        // paramstring goes after "#SC=" exactly as the caller built it; the tick's
                        // checkit < 1 rule sets 1 on "#SC:1" and 2 on "#SC:2" or the limit.
                        serialPort1.WriteLine("#SC=" + paramstring + System.Environment.NewLine);
                        checkit = 0;
                        retryval = 0;
                        checktimer.Enabled = true;
                        while (checkit < 1)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        checktimer.Enabled = false;
                        retryval = 0;
                        if (checkit == 1)
                        {
                            // 18 selects the tick rule for "#GT": "#GT:1" gives 19, "#GT:2" or the
                            // limit 20, and other text containing "#GT" 100.
                            checkit = 18;
                            readingval.Text = "";
                            if (globalclass.sampleperiod < 3600)
                            {
                                serialPort1.WriteLine("#GT" + System.Environment.NewLine);
                            }
                            else
                            {
                                serialPort1.WriteLine("#GT" + System.Environment.NewLine);
                            }
                            retryval = 0;
                            checktimer.Enabled = true;
                            while (checkit < 19)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 19)
                            {
                                //store temporary value or return value
                                string[] grv = readingval.Text.Replace("#GT:1:", "").Split(',');
                                // Set only after the "#GT" reply has been read: "#ST:1" gives 21
                                // and "#ST:2" or the limit 22.
                                checkit = 20;
                                readingval.Text = "";
                                // The first "#GT" field is sent back in "#ST" with 15 when
                                // sampleperiod is under 3600 and 30 otherwise. Example:
                                // sampleperiod 600 sends "#ST=" + grv[0] + ",15"; 3600 sends
                                // ",30".
                                if (globalclass.sampleperiod < 3600)
                                {
                                    serialPort1.WriteLine("#ST=" + grv[0] + ",15" + System.Environment.NewLine);
                                }
                                else
                                {
                                    serialPort1.WriteLine("#ST=" + grv[0] + ",30" + System.Environment.NewLine);
                                }
                                retryval = 0;
                                checktimer.Enabled = true;
                                while (checkit < 21)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 21)
                                {
                                    bool aok = true;
                                    // Only the upper-case type string compared here, with
                                    // probetype above 0, gets "#TP"; checkit is 21 from "#ST", so
                                    // "#TP:1" gives 23 and "#TP:2" or the limit 24.
                                    if ((globalclass.probetype > 0)&&(globalclass.sensortype.ToUpper() == "EL-WIFI-TP"))
                                    {
                                        readingval.Text = "";
                                        serialPort1.WriteLine("#TP=" + globalclass.probetype + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 23)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        retryval = 0;
                                        // Only 24, from "#TP:2" or the 10-tick limit, stops the
                                        // save here.
                                        if (checkit == 24)
                                        {
                                            aok = false;
                                        }
                                    }
                                    if (aok==false)
                                    {
                                        return false;
                                    }
                                    // Three extra writes for this type, each checked only for its
                                    // own error value.
                                    if (globalclass.sensortype.ToUpper() == "EL-WIFI-TC")
                                    {
                                        // Sent with checkit 23: "#SM:1" gives 25, and "#SM:2" or
                                        // the limit gives 26, which ends the save.
                                        checkit = 23;
                                        readingval.Text = "";
                                        serialPort1.WriteLine("#SM=" + globalclass.audit + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 25)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        retryval = 0;
                                        if (checkit == 26)
                                        {
                                            return false;
                                        }
                                        // Sends probetype with checkit 25: "#SP:1" gives 27, and
                                        // "#SP:2" or the limit gives 28, which ends the save.
                                        checkit = 25;
                                        readingval.Text = "";
                                        serialPort1.WriteLine("#SP=" + globalclass.probetype + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 27)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        retryval = 0;
                                        if (checkit == 28)
                                        {                                            
                                            return false;
                                        }
                                        checkit = 27;
                                        readingval.Text = "";
                                        // Sends 1, three empty fields and alarmdelay twice, so the
                                        // delay sits in field 4, the position getSensorSettings
                                        // reads it from in the "#AG" reply; "#AS:1" gives 29 and
                                        // 30 ends the save.
                                        serialPort1.WriteLine("#AS=1,,,," + globalclass.alarmdelay + "," + globalclass.alarmdelay + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 29)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        retryval = 0;
                                        if (checkit == 30)
                                        {
                                            return false;
                                        }
                                    }
                                    // 1 selects the tick rule for "#SK": "#SK:1" gives 3 and
                                    // "#SK:2" or the limit 4.
                                    checkit = 1;
                                    readingval.Text = "";
                                    serialPort1.WriteLine("#SK" + System.Environment.NewLine);
                                    retryval = 0;
                                    checktimer.Enabled = true;
                                    while (checkit < 3)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;
                                    retryval = 0;
                                    readingval.Text = "";
                                    // On 3 checkit already holds the value the "#MR" rule expects,
                                    // so it is not set again before sending.
                                    if (checkit == 3)
                                    {
                                        readingval.Text = "";
                                        serialPort1.WriteLine("#MR" + System.Environment.NewLine);
                                        retryval = 0;
                                        checktimer.Enabled = true;
                                        while (checkit < 5)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        if (checkit == 5)
                                        {
                                            // Keeps the text from "#MR:1" on and removes the
                                            // prefix, as on the retry path.
                                            readingval.Text = readingval.Text.Substring(readingval.Text.IndexOf("#MR:1")).Replace("#MR:1:", "").Trim();
                                            globalclass.macaddress = readingval.Text;
                                            globalclass.testmacaddress = globalclass.macaddress;
                                            //now test to see what sensorno to assign
                                            int newsensorno = 0;
                                            bool itexists = false;

                                            // Same sensorno choice as on the retry path: an
                                            // existing MAC keeps its number, a new one gets the
                                            // current maximum plus one.
                                            System.Data.OleDb.OleDbCommand dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT count(*) from sensors where macaddress = ?", globalclass.dbconn);
                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                            if (Convert.ToInt32(dbWindowsCmd.ExecuteScalar()) > 0)
                                            {
                                                dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT sensorno from sensors where macaddress = ?", globalclass.dbconn);
                                                dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                newsensorno = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                                itexists = true;
                                            }
                                            else
                                            {
                                                dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT max(sensorno) from sensors", globalclass.dbconn);
                                                if (dbWindowsCmd.ExecuteScalar() != DBNull.Value)
                                                {
                                                    newsensorno = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                                }
                                                else
                                                {
                                                    newsensorno = 0;
                                                }
                                                newsensorno++;
                                            }
                                            dbWindowsCmd.Dispose();
                                            DateTime reference = new DateTime(1970, 1, 1, 0, 0, 0);
                                            DateTime v = DateTime.Now;
                                            TimeSpan sp = v.Subtract(reference);
                                            int nowuint = Convert.ToInt32(sp.TotalSeconds);
                                            readingval.Text = "";
                                            // Sent with checkit 5, as on the retry path.
                                            serialPort1.WriteLine("#TS=" + nowuint + System.Environment.NewLine);
                                            retryval = 0;
                                            checktimer.Enabled = true;
                                            while (checkit < 7)
                                            {
                                                System.Windows.Forms.Application.DoEvents();
                                            }
                                            checktimer.Enabled = false;
                                            if (checkit == 7)
                                            {
                                                // Unlike the retry path, only "#TC:3" (150) is tried
                                                // again here, after an "#AN" query; any other
                                                // unsuccessful "#TC" result returns false at once.
                                                while (1 == 1)
                                                {
                                                    readingval.Text = "";
                                                    serialPort1.WriteLine("#TC" + System.Environment.NewLine);
                                                    retryval = 0;
                                                    checktimer.Enabled = true;
                                                    while (checkit < 9)
                                                    {
                                                        System.Windows.Forms.Application.DoEvents();
                                                    }
                                                    checktimer.Enabled = false;

                                                    if (checkit == 9)
                                                    {
                                                        // Moves checkit off the value the "#TC" rule uses
                                                        // before the database work starts.
                                                        checkit = 11;
                                                        if (itexists)
                                                        {
                                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT sensorid from sensors where macaddress = ?", globalclass.dbconn);
                                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                            if (dbWindowsCmd.ExecuteScalar() != DBNull.Value)
                                                            {
                                                                int newsensorid = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                                                dbWindowsCmd.Dispose();
                                                                returnvalue = true;
                                                                // A false result from createCSV shows a message and
                                                                // makes the call return false; the update still
                                                                // runs.
                                                                if (!globalclass.createCSV(newsensorid, false, true, true))
                                                                {
                                                                    System.Windows.Forms.MessageBox.Show("Error creating data file");
                                                                    returnvalue = false;
                                                                }
                                                            }
                                                            // Positional parameters again: the order below has
                                                            // to follow the ? markers, ending with the MAC for
                                                            // the WHERE clause.
                                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("UPDATE sensors set sensorname = ?, tempunit = ?, ipaddress = ?, dateadded = now(), sampleperiod = ?, oldsampleperiod = ?, nosamples = ?, tempminalarm = ?, tempmin = ?, tempmaxalarm = ?, tempmax = ?, humidminalarm = ?, humidmin = ?, humidmaxalarm = ?, humidmax = ?, tempalarmhold = ?, humidalarmhold = ?, updated = 0, ssid = ?, sensortype = ?, firmwareversion = ?, probetype = ?, alarmdelay = ?, audit = ? where macaddress = ?", globalclass.dbconn);
                                                            dbWindowsCmd.Parameters.AddWithValue("@sensorname", globalclass.sensorname);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempunit", globalclass.tempunit);
                                                            dbWindowsCmd.Parameters.AddWithValue("@ipaddress", globalclass.sensorip ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@sampleperiod", globalclass.sampleperiod);
                                                            dbWindowsCmd.Parameters.AddWithValue("@oldsampleperiod", globalclass.sampleperiod);
                                                            dbWindowsCmd.Parameters.AddWithValue("@nosamples", globalclass.nosamples);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempminalarm", globalclass.tempminalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempmin", globalclass.tempmin);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempmaxalarm", globalclass.tempmaxalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempmax", globalclass.tempmax);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidminalarm", globalclass.humidminalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidmin", globalclass.humidmin);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidmaxalarm", globalclass.humidmaxalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidmax", globalclass.humidmax);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempalarmhold", globalclass.tempalarmhold);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidalarmhold", globalclass.humidalarmhold);
                                                            dbWindowsCmd.Parameters.AddWithValue("@ssid", globalclass.ssid ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@sensortype", globalclass.sensortype ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@firmwareversion", globalclass.sensorfv ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@probetype", globalclass.probetype);
                                                            dbWindowsCmd.Parameters.AddWithValue("@alarmdelay", globalclass.alarmdelay);
                                                            dbWindowsCmd.Parameters.AddWithValue("@audit", globalclass.audit);
                                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                            try
                                                            {
                                                                dbWindowsCmd.ExecuteNonQuery();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                                                returnvalue = false;
                                                            }
                                                            // Removes sensorsup rows for this MAC; a failure
                                                            // shows the database message and makes the call
                                                            // return false.
                                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("DELETE from sensorsup where macaddress = ?", globalclass.dbconn);
                                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                            try
                                                            {
                                                                dbWindowsCmd.ExecuteNonQuery();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                                                returnvalue = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // so is one more than the largest value in the
                                                            // table, or 1 when the table is empty.
                                                            int newsonetworks = 0;
                                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT max(so) from sensors", globalclass.dbconn);
                                                            if (dbWindowsCmd.ExecuteScalar() != DBNull.Value)
                                                            {
                                                                newsonetworks = Convert.ToInt32(dbWindowsCmd.ExecuteScalar()) + 1;
                                                            }
                                                            else
                                                            {
                                                                newsonetworks = 1;
                                                            }
                                                            int newsensorid = -1;
                                                            bool dodata = false;
                                                            // 25 positional ? markers; dateadded and updated are
                                                            // set inside the SQL.
                                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("INSERT INTO sensors(sensorno,macaddress,sensorname,tempunit,ipaddress,dateadded,sampleperiod,oldsampleperiod,nosamples,tempminalarm,tempmin,tempmaxalarm,tempmax,humidminalarm,humidmin,humidmaxalarm,humidmax,tempalarmhold,humidalarmhold,updated,so,ssid,sensortype,firmwareversion,probetype, alarmdelay, audit) VALUES (?,?,?,?,?,now(),?,?,?,?,?,?,?,?,?,?,?,?,?,0,?,?,?,?,?,?,?)", globalclass.dbconn);
                                                            dbWindowsCmd.Parameters.AddWithValue("@sensorno", newsensorno);
                                                            dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                            dbWindowsCmd.Parameters.AddWithValue("@sensorname", globalclass.sensorname);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempunit", globalclass.tempunit);
                                                            dbWindowsCmd.Parameters.AddWithValue("@ipaddress", globalclass.sensorip.ToString());
                                                            dbWindowsCmd.Parameters.AddWithValue("@sampleperiod", globalclass.sampleperiod);
                                                            dbWindowsCmd.Parameters.AddWithValue("@oldsampleperiod", globalclass.sampleperiod);
                                                            dbWindowsCmd.Parameters.AddWithValue("@nosamples", globalclass.nosamples);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempminalarm", globalclass.tempminalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempmin", globalclass.tempmin);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempmaxalarm", globalclass.tempmaxalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempmax", globalclass.tempmax);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidminalarm", globalclass.humidminalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidmin", globalclass.humidmin);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidmaxalarm", globalclass.humidmaxalarm);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidmax", globalclass.humidmax);
                                                            dbWindowsCmd.Parameters.AddWithValue("@tempalarmhold", globalclass.tempalarmhold);
                                                            dbWindowsCmd.Parameters.AddWithValue("@humidalarmhold", globalclass.humidalarmhold);
                                                            dbWindowsCmd.Parameters.AddWithValue("@so", newsonetworks);
                                                            dbWindowsCmd.Parameters.AddWithValue("@ssid", globalclass.ssid ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@sensortype", globalclass.sensortype ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@firmwareversion", globalclass.sensorfv ?? "");
                                                            dbWindowsCmd.Parameters.AddWithValue("@probetype", globalclass.probetype);
                                                            dbWindowsCmd.Parameters.AddWithValue("@alarmdelay", globalclass.alarmdelay);
                                                            dbWindowsCmd.Parameters.AddWithValue("@audit", globalclass.audit);
                                                            try
                                                            {
                                                                dbWindowsCmd.ExecuteNonQuery();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Here the insert error is shown at once as well as
                                                                // kept in debug for the fuller message below.
                                                                debug = (ex.Message.ToString());
                                                                MessageBox.Show("error inserting " + ex.Message.ToString());
                                                                dodata = true;
                                                            }
                                                            if (!dodata)
                                                            {
                                                                // The new id is the largest sensorid stored for this
                                                                // MAC.
                                                                dbWindowsCmd = new System.Data.OleDb.OleDbCommand("SELECT max(sensorid) from sensors where macaddress = ?", globalclass.dbconn);
                                                                dbWindowsCmd.Parameters.AddWithValue("@macaddress", globalclass.macaddress.ToString());
                                                                try
                                                                {
                                                                    newsensorid = Convert.ToInt32(dbWindowsCmd.ExecuteScalar());
                                                                }
                                                                catch (Exception)
                                                                {
                                                                    dodata = true;
                                                                }
                                                                if (!dodata)
                                                                {
                                                                    string mydir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                                                    string myotherdir = System.IO.Path.Combine(mydir, Config.softwarename);

                                                                    // The archive folder is the Personal folder joined
                                                                    // with Config.softwarename, as on the retry path.
                                                                    globalclass.archiveIt(myotherdir, newsensorid);

                                                                    if (!globalclass.createData(newsensorid))
                                                                    {
                                                                        System.Windows.Forms.MessageBox.Show("Error Creating Data File");
                                                                    }
                                                                    else
                                                                    {
                                                                        // recreateData and a true result both depend on
                                                                        // createData succeeding.
                                                                        globalclass.recreateData = true;
                                                                        returnvalue = true;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    System.Windows.Forms.MessageBox.Show("Error identifying sensor");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                System.Windows.Forms.MessageBox.Show("Error saving sensor data" + System.Environment.NewLine + System.Environment.NewLine + "Error Message: " + debug + Environment.NewLine + Environment.NewLine + "INSERT INTO sensors(sensorno,macaddress,sensorname,tempunit,ipaddress,dateadded,sampleperiod,oldsampleperiod,nosamples,tempminalarm,tempmin,tempmaxalarm,tempmax,humidminalarm,humidmin,humidmaxalarm,humidmax,tempalarmhold,humidalarmhold,updated,so,ssid,sensortype,firmwareversion) VALUES (" + newsensorno + ",'" + globalclass.macaddress.ToString() + "','" + globalclass.sensorname.Replace("'", "''") + "'," + globalclass.tempunit + ",'" + globalclass.sensorip.ToString() + "',now()," + globalclass.sampleperiod + "," + globalclass.sampleperiod + "," + globalclass.nosamples + "," + globalclass.tempminalarm + "," + globalclass.tempmin.ToString().Replace(",", ".") + "," + globalclass.tempmaxalarm + "," + globalclass.tempmax.ToString().Replace(",", ".") + "," + globalclass.humidminalarm + "," + globalclass.humidmin + "," + globalclass.humidmaxalarm + "," + globalclass.humidmax + "," + globalclass.tempalarmhold + "," + globalclass.humidalarmhold + ",0," + newsonetworks + ",'" + globalclass.ssid + "','" + globalclass.sensortype + "','" + globalclass.sensorfv + "')");
                                                            }
                                                            // Removes sensorsup rows for the new id, or for -1
                                                            // when the insert or the id lookup failed.
                                                            dbWindowsCmd = new System.Data.OleDb.OleDbCommand("DELETE from sensorsup where sensorid = " + newsensorid.ToString(), globalclass.dbconn);
                                                            try
                                                            {
                                                                dbWindowsCmd.ExecuteNonQuery();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                System.Windows.Forms.MessageBox.Show("Error saving to data" + Environment.NewLine + Environment.NewLine + ex.Message.ToString());
                                                            }
                                                        }
                                                        dbWindowsCmd.Dispose();
                                                        // The result depends only on the database steps.
                                                        return returnvalue;
                                                    }
                                                    else if (checkit == 150)
                                                    {
                                                        // "#TC:3" leads to an "#AN" query with checkit 151:
                                                        // "#AN:1" gives 152, after which "#TC" is sent
                                                        // again. That tick rule has no tick limit, so the
                                                        // wait ends only on an "#AN" reply, "#CT" or a
                                                        // cancel.
                                                        checkit = 151;
                                                        if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                                        serialPort1.WriteLine("#AN" + System.Environment.NewLine);
                                                        retryval = 0;
                                                        readingval.Text = "";
                                                        checktimer.Interval = 500;
                                                        checktimer.Enabled = true;
                                                        while (checkit < 152)
                                                        {
                                                            System.Windows.Forms.Application.DoEvents();
                                                        }
                                                        checktimer.Enabled = false;
                                                        if (checkit == 152)
                                                        {
                                                            // Back to 7 so the resent "#TC" is matched by the
                                                            // "#TC" rule.
                                                            checkit = 7;
                                                            continue;
                                                        }
                                                        else if (checkit == 100)
                                                        {
                                                            // Resync during the "#AN" query, with one attempt; a
                                                            // success breaks out of the "#TC" loop and the
                                                            // continue after it resends "#SC".
                                                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                                            retryval = 0;
                                                            readingval.Text = "";
                                                            checktimer.Interval = 500;
                                                            checktimer.Enabled = true;
                                                            while (checkit < 101)
                                                            {
                                                                System.Windows.Forms.Application.DoEvents();
                                                            }
                                                            checktimer.Enabled = false;
                                                            if (checkit == 101)
                                                            {
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                return false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // 153 from "#AN:2" or a cancel value ends the save.
                                                            return false;
                                                        }
                                                    }
                                                    else if (checkit == 100)
                                                    {
                                                        // Resync during "#TC", with one attempt; success
                                                        // breaks out and the save restarts from "#SC".
                                                        if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                                        serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                                        retryval = 0;
                                                        readingval.Text = "";
                                                        checktimer.Interval = 500;
                                                        checktimer.Enabled = true;
                                                        while (checkit < 101)
                                                        {
                                                            System.Windows.Forms.Application.DoEvents();
                                                        }
                                                        checktimer.Enabled = false;
                                                        if (checkit == 101)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            return false;
                                                        }
                                                    }
                                                    // Any other "#TC" result, such as 10 from "#TC:2" or
                                                    // the 30-tick limit, makes retrycnt 1 and ends the
                                                    // call.
                                                    retrycnt++;
                                                    if (retrycnt >= 1)
                                                    {
                                                        return false;
                                                    }
                                                    checkit = 7;
                                                }
                                                // Reached only after a break from a successful
                                                // resync; restarts the full path from "#SC".
                                                continue;
                                            }
                                            else if (checkit == 100)
                                            {
                                                // Resync during "#TS", with one attempt; success
                                                // restarts from "#SC".
                                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                                retryval = 0;
                                                readingval.Text = "";
                                                checktimer.Interval = 500;
                                                checktimer.Enabled = true;
                                                while (checkit < 101)
                                                {
                                                    System.Windows.Forms.Application.DoEvents();
                                                }
                                                checktimer.Enabled = false;
                                                if (checkit == 101)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                // Reached on 8 ("#TS:2") or a cancel value.
                                                return false;
                                            }
                                        }
                                        else if (checkit == 100)
                                        {
                                            // Resync during "#MR", with one attempt; success
                                            // restarts from "#SC".
                                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                            retryval = 0;
                                            readingval.Text = "";
                                            checktimer.Interval = 500;
                                            checktimer.Enabled = true;
                                            while (checkit < 101)
                                            {
                                                System.Windows.Forms.Application.DoEvents();
                                            }
                                            checktimer.Enabled = false;
                                            if (checkit == 101)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            // Reached on 6 ("#MR:2" or the limit) or a cancel
                                            // value.
                                            return false;
                                        }
                                    }
                                    else if (checkit == 100)
                                    {
                                        // Resync during "#SK", with one attempt; success restarts
                                        // from "#SC".
                                        if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                        serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                        retryval = 0;
                                        readingval.Text = "";
                                        checktimer.Interval = 500;
                                        checktimer.Enabled = true;
                                        while (checkit < 101)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        checktimer.Enabled = false;
                                        if (checkit == 101)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        // Reached on 4 ("#SK:2" or the limit) or a cancel value.
                                        return false;
                                    }
                                }
                                else if (checkit == 100)
                                {
                                    // Resync during "#ST", with one attempt; success restarts from
                                    // "#SC".
                                    if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                    serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                    retryval = 0;
                                    readingval.Text = "";
                                    checktimer.Interval = 500;
                                    checktimer.Enabled = true;
                                    while (checkit < 101)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    checktimer.Enabled = false;
                                    if (checkit == 101)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Reached on 22 ("#ST:2" or the limit) or a cancel value.
                                    return false;
                                }
                            }
                            else if (checkit == 100)
                            {
                                // Resync during "#GT", with one attempt; success restarts from
                                // "#SC".
                                if (!serialPort1.IsOpen) { serialPort1.Open(); }
                                serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                                retryval = 0;
                                readingval.Text = "";
                                checktimer.Interval = 500;
                                checktimer.Enabled = true;
                                while (checkit < 101)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                checktimer.Enabled = false;
                                if (checkit == 101)
                                {
                                    continue;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Reached on 20 ("#GT:2" or the limit) or a cancel value.
                                return false;
                            }
                        }
                        else if (checkit == 100)
                        {
                            // Resync during "#SC" itself; a failed attempt falls to the false
                            // below.
                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                            retryval = 0;
                            readingval.Text = "";
                            checktimer.Interval = 500;
                            checktimer.Enabled = true;
                            while (checkit < 101)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 101)
                            {
                                continue;
                            }
                        }
                        // Reached on 2 ("#SC:2" or the limit), a cancel value or a failed resync.
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception, including a database error outside the inner try blocks, becomes
                // false.
                return false;
            }
        }
        
        /// <summary>
        /// Sends "#TC" and reports whether the sensor answers "#TC:1" within the 180-tick limit
        /// (about 90 s); "#TC:2", "#TC:3" and the limit all give false. A "#CT" reply starts the
        /// usual "#AK" resync, after which "#TC" is sent again.
        /// </summary>
        public bool testConnection()
        {
            readingval.Text = "";
            // Mode 6 is the only mode whose tick tests the limit before it looks at the reply
            // text.
            whatdoin = 6;
            int retrycnt = 0;
            // Reset once here and again after each resync, not before every send, since only a
            // resync brings the loop back round.
            checkit = 0;
            try
            {
                while (1 == 1)
                {
                    serialPort1.WriteLine("#TC" + System.Environment.NewLine);
                    retryval = 0;
                    checktimer.Enabled = true;
                    while (checkit < 1)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    checktimer.Enabled = false;
                    if (checkit == 1)
                    {
                        return true;
                    }
                    else if (checkit == 100)
                    {
                        // Resync: up to four failed "#AK" attempts in this call before giving up.
                        while (1 == 1)
                        {
                            if (!serialPort1.IsOpen) { serialPort1.Open(); }
                            serialPort1.WriteLine("#AK" + System.Environment.NewLine);
                            retryval = 0;
                            readingval.Text = "";
                            checktimer.Interval = 500;
                            checktimer.Enabled = true;
                            while (checkit < 101)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            checktimer.Enabled = false;
                            if (checkit == 101)
                            {
                                break;
                            }
                            else
                            {
                                if (retrycnt >= 3)
                                {
                                    retrycnt = 0;
                                    return false;
                                }
                                else
                                {
                                    retrycnt++;
                                }
                                checkit = 100;
                            }
                        }
                        // Back below 1 so the resent "#TC" is judged afresh.
                        checkit = 0;
                        continue;
                    }
                    // Reached on 2 ("#TC:2", "#TC:3" or the limit) or a cancel value.
                    return false;
                }
            }
            catch
            {
                // Any exception, such as writing to a port that is not open, becomes false.
                return false;
            }
        }

        /// <summary>
        /// Converts Celsius to Fahrenheit and rounds to the nearest half degree: first to one
        /// decimal, then doubled and rounded to a whole number away from zero, then halved.
        /// Example: 21.3 gives 70.34, then 70.3, then 140.6, 141 and finally 70.5.
        /// </summary>
        static public double ctof(double c)
        {
            double f = Math.Round((((1.8 * c) + 32)), 1);
            f = Math.Round((f * 2), MidpointRounding.AwayFromZero);
            return Math.Round((f / 2), 1);
        }
        /// <summary>
        /// Maps a dBm reading to a bar count from "1" to "5" by testing the thresholds from weakest
        /// up. Example: -70 is not at or below -79 but is at or below -68, so it gives "3"; -50
        /// passes every test and gives "5". A non-numeric value throws, which runNetworkScan's
        /// catch turns into false.
        /// </summary>
        public string getsig(string signalin)
        {
            if (Convert.ToInt32(signalin) <= -89)
            {
                return "1";
            }
            else if (Convert.ToInt32(signalin) <= -79)
            {
                return "2";
            }
            else if (Convert.ToInt32(signalin) <= -68)
            {
                return "3";
            }
            else if (Convert.ToInt32(signalin) <= -58)
            {
                return "4";
            }
            else
            {
                return "5";
            }
        }
        /// <summary>
        /// Builds the two-character sort key used by runNetworkScan: 100 plus the dBm value, with a
        /// leading zero when the result is under 10, so for readings from -100 to -1 a stronger
        /// signal gives a larger key that also sorts correctly as text. Example: -52 gives "48",
        /// -95 gives "05".
        /// </summary>
        public string getsig2(string signalin)
        {
            int signalval = 100+Convert.ToInt32(signalin);
            string tempval = "";
            if (signalval < 10)
            {
                tempval = "0" + signalval.ToString();
            }
            else
            {
                tempval = signalval.ToString();
            }
            return tempval;
        }
        /// <summary>
        /// Turns the sensor's security code into the name shown in the network list; any code other
        /// than the three listed gives "none". The comparison is exact, so the caller trims the
        /// field first.
        /// </summary>
        public string getsec(string secin)
        {
            if (secin == "S1")
            {
                return "WEP";
            }
            else if (secin == "S2")
            {
                return "WPA";
            }
            else if (secin == "S3")
            {
                return "WPA2";
            }
            else
            {
                return "none";
            }
        }

        /// <summary>
        /// Runs every 500 ms while a method waits. It first honours a cancel request, then uses
        /// whatdoin to pick a set of rules keyed on checkit, counts one tick in retryval and looks
        /// for the expected reply in readingval. Most rules move checkit to a success value, to an
        /// error value, or to 100 for a "#CT" reply, and set a fixed value once their tick limit is
        /// reached; with no match the rule leaves checkit alone and the waiting loop keeps
        /// spinning.
        /// </summary>
        private void checktimer_Tick(object sender, EventArgs e)
        {
            // Tested before anything else, so a "1" in cancelval ends any current wait with 300,
            // above every threshold the methods wait on; the box is set back to "0" so the request
            // acts once.
            if (cancelval.Text == "1")
            {
                checkit = 300;
                cancelval.Text = "0";
                return;                
            }
            // Mode 1, used by runPluginTest.
            if (whatdoin == 1)
            {
                //testing connection
                retryval++;
                // In the 100 state only "#AK" replies count, with no tick limit; 101 and 102 also
                // clear the box so the resent command starts with empty text.
                if (checkit == 100)
                {
                    if (readingval.Text.Contains("#AK:1"))
                    {
                        checkit = 101;
                        readingval.Text = null;
                        return;
                    }
                    else if (readingval.Text.Contains("#AK:2"))
                    {
                        checkit = 102;
                        readingval.Text = null;
                        return;
                    }
                }
                else if (checkit < 1)
                {
                    // Ten ticks, about 5 s. "#AK:1" is tested before "#CT", so a box holding both
                    // counts as success.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#AK:1"))
                        {
                            checkit = 1;
                            return;
                        }
                        else if (readingval.Text.Contains("#AK:2"))
                        {
                            checkit = 2;//responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 2;
                        return;
                    }
                }
                else if (checkit < 3)
                {
                    // Handles "#CS" replies while checkit is 1 or 2, with the same 10-tick limit.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#CS:1"))
                        {
                            checkit = 3;
                            return;
                        }
                        else if (readingval.Text.Contains("#CS:2"))
                        {
                            checkit = 4; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 3;
                        return;
                    }
                }
            }
            else if (whatdoin == 2)
            {
                //reading network
                retryval++;
                // Mode 2, used by runNetworkScan; the 100 state works as in mode 1.
                if (checkit == 100)
                {
                    if (readingval.Text.Contains("#AK:1"))
                    {
                        checkit = 101;
                        readingval.Text = null;
                        return;
                    }
                    else if (readingval.Text.Contains("#AK:2"))
                    {
                        checkit = 102;
                        readingval.Text = null;
                        return;
                    }
                }
                else if (checkit < 1)
                {
                    // "#VR" replies while checkit is below 1, with 10 ticks.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#VR:1"))
                        {
                            checkit = 1;
                            return;
                        }
                        else if (readingval.Text.Contains("#VR:2"))
                        {
                            checkit = 2; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 2;
                        return;
                    }
                }
                else if (checkit < 3)
                {
                    // Covers checkit 1 and 2, the value runNetworkScan leaves after "#VR:1"; ten
                    // ticks for "#MR".
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#MR:1"))
                        {
                            checkit = 3;
                            return;
                        }
                        else if (readingval.Text.Contains("#MR:2"))
                        {
                            checkit = 4; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 4;
                        return;
                    }
                }
                else if (checkit < 5)
                {
                    // "#SR" gets twice the usual limit, 20 ticks (about 10 s).
                    if (retryval < 20)
                    {
                        if (readingval.Text.Contains("#SR:1"))
                        {
                            checkit = 5;
                            return;
                        }
                        else if (readingval.Text.Contains("#SR:2"))
                        {
                            checkit = 6; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 6;
                        return;
                    }
                }
                else if (checkit < 7)
                {
                    // Shared by the "#TT" and "#GP" steps; which reply is awaited depends only on
                    // whether globalclass.sensortype equals the string tested here.
                    if (retryval < 20)
                    {
                        if (globalclass.sensortype == "EL-WiFi-TC")
                        {
                            if (readingval.Text.Contains("#GP:1"))
                            {
                                checkit = 7;
                                return;
                            }
                            else if (readingval.Text.Contains("#GP:2"))
                            {
                                checkit = 8; //responded but returned error
                                return;
                            }
                            else if (readingval.Text.Contains("#CT"))
                            {
                                checkit = 100;//restart it
                                return;
                            }
                        }
                        else
                        {
                            if (readingval.Text.Contains("#TT:1"))
                            {
                                checkit = 7;
                                return;
                            }
                            else if (readingval.Text.Contains("#TT:2"))
                            {
                                checkit = 8; //responded but returned error
                                return;
                            }
                            else if (readingval.Text.Contains("#CT"))
                            {
                                checkit = 100;//restart it
                                return;
                            }
                        }
                    }
                    else
                    {
                        checkit = 8;
                        return;
                    }
                }
            }
            else if (whatdoin == 3)
            {
                //testing connection
                retryval++;
                // Mode 3, used by runNetworkTest; the 100 state works as in the other modes.
                if (checkit == 100)
                {
                    if (readingval.Text.Contains("#AK:1"))
                    {
                        checkit = 101;
                        readingval.Text = null;
                        return;
                    }
                    else if (readingval.Text.Contains("#AK:2"))
                    {
                        checkit = 102;
                        readingval.Text = null;
                        return;
                    }
                }
                else if (checkit < 1)
                {
                    // "#PS" replies, with 60 ticks (about 30 s).
                    if (retryval < 60)
                    {
                        if (readingval.Text.Contains("#PS:1"))
                        {
                            checkit = 1;
                            return;
                        }
                        else if (readingval.Text.Contains("#PS:2"))
                        {
                            checkit = 2; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 2;
                        return;
                    }
                }
                else if (checkit < 3)
                {
                    // "#DA" replies while checkit is 1 or 2; runNetworkTest jumps from 1 straight
                    // to 3, so it does not wait here.
                    if (retryval < 60)
                    {
                        if (readingval.Text.Contains("#DA:1"))
                        {
                            checkit = 3;
                            return;
                        }
                        else if (readingval.Text.Contains("#DA:2"))
                        {
                            checkit = 4; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 4;
                        return;
                    }
                }
                else if (checkit < 5)
                {
                    // First "#PK", reached at checkit 3 or 4.
                    if (retryval < 60)
                    {
                        if (readingval.Text.Contains("#PK:1"))
                        {
                            checkit = 5;
                            return;
                        }
                        else if (readingval.Text.Contains("#PK:2"))
                        {
                            checkit = 6; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 6;
                        return;
                    }
                }
                else if (checkit < 7)
                {
                    // Key reply, with 100 ticks (about 50 s). Example: lookfor "#S2:" makes
                    // "#S2:1" success and "#S2:2" an error.
                    if (retryval < 100)
                    {
                        if (readingval.Text.Contains(lookfor + "1"))
                        {
                            checkit = 7;
                            return;
                        }
                        else if (readingval.Text.Contains(lookfor + "2"))
                        {
                            checkit = 8; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 8;
                        return;
                    }
                }
                else if (checkit < 9)
                {
                    // Second "#PK", reached at checkit 7 or 8.
                    if (retryval < 60)
                    {
                        if (readingval.Text.Contains("#PK:1"))
                        {
                            checkit = 9;
                            return;
                        }
                        else if (readingval.Text.Contains("#PK:2"))
                        {
                            checkit = 10; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 10;
                        return;
                    }
                }
                else if (checkit < 11)
                {
                    // Here any "#DA" text other than ":1" or ":2" sets 100, where the other rules
                    // test "#CT".
                    if (retryval < 90)
                    {
                        if (readingval.Text.Contains("#DA:1"))
                        {
                            checkit = 11;
                            return;
                        }
                        else if (readingval.Text.Contains("#DA:2"))
                        {
                            checkit = 12; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#DA"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 12;
                        return;
                    }
                }
                else if (checkit < 13)
                {
                    // "#AN" replies, with 90 ticks (about 45 s).
                    if (retryval < 90)
                    {
                        if (readingval.Text.Contains("#AN:1"))
                        {
                            checkit = 13;
                            return;
                        }
                        else if (readingval.Text.Contains("#AN:2"))
                        {
                            checkit = 14; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 14;
                        return;
                    }
                }
            }
            else if (whatdoin == 4)
            {
                // Mode 4, used by getSensorSettings.
                retryval++;
                if (checkit == 100)
                {
                    if (readingval.Text.Contains("#AK:1"))
                    {
                        checkit = 101;
                        readingval.Text = null;
                        return;
                    }
                    else if (readingval.Text.Contains("#AK:2"))
                    {
                        checkit = 102;
                        readingval.Text = null;
                        return;
                    }
                }
                else if (checkit < 1)
                {
                    // "#SG" replies, with 10 ticks.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#SG:1"))
                        {
                            checkit = 1;
                            return;
                        }
                        else if (readingval.Text.Contains("#SG:2"))
                        {
                            checkit = 2; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {

                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 2;
                        return;
                    }
                }
                else if (checkit == 1)
                {
                    // Exact match on 1, the value getSensorSettings sets before "#AG=1".
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#AG:1"))
                        {
                            checkit = 3;
                            return;
                        }
                        else if (readingval.Text.Contains("#AG:2"))
                        {
                            checkit = 4; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 4;
                        return;
                    }
                }
                else if (checkit == 3)
                {
                    // Exact match on 3, the value getSensorSettings sets before "#GM".
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#GM:1"))
                        {
                            checkit = 5;
                            return;
                        }
                        else if (readingval.Text.Contains("#GM:2"))
                        {
                            checkit = 6; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 6;
                        return;
                    }
                }
            }
            else if (whatdoin == 5)
            {
                // Mode 5, used by runFinalSave; each rule below matches one exact checkit value.
                retryval++;
                if (checkit == 100)
                {
                    if (readingval.Text.Contains("#AK:1"))
                    {
                        checkit = 101;
                        readingval.Text = null;
                        return;
                    }
                    else if (readingval.Text.Contains("#AK:2"))
                    {
                        checkit = 102;
                        readingval.Text = null;
                        return;
                    }
                }
                else if (checkit < 1)
                {
                    // "#SC" replies while checkit is below 1.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#SC:1"))
                        {
                            checkit = 1;
                            return;
                        }
                        else if (readingval.Text.Contains("#SC:2"))
                        {
                            checkit = 2; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 2;
                        return;
                    }
                }
                else if (checkit == 1)
                {
                    // "#SK" replies at exactly 1.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#SK:1"))
                        {
                            checkit = 3;
                            return;
                        }
                        else if (readingval.Text.Contains("#SK:2"))
                        {
                            checkit = 4; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 4;
                        return;
                    }
                }
                else if (checkit == 3)
                {
                    // "#MR" replies at exactly 3; any text containing "#MR" other than ":1" or
                    // ":2" sets 100.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#MR:1"))
                        {
                            checkit = 5;
                            return;
                        }
                        else if (readingval.Text.Contains("#MR:2"))
                        {
                            checkit = 6; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#MR"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 6;
                        return;
                    }
                }
                else if (checkit == 5)
                {
                    // "#TS" replies at exactly 5.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#TS:1"))
                        {
                            checkit = 7;
                            return;
                        }
                        else if (readingval.Text.Contains("#TS:2"))
                        {
                            checkit = 8; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                    else
                    {
                        checkit = 7;
                        return;
                    }
                }
                else if (checkit == 7)
                {
                    // "#TC" replies at exactly 7, with 30 ticks (about 15 s); "#TC:3" sets 150,
                    // which runFinalSave answers with an "#AN" query.
                    if (retryval < 30)
                    {
                        if (readingval.Text.Contains("#TC:1"))
                        {
                            checkit = 9;
                            return;
                        }
                        else if (readingval.Text.Contains("#TC:2"))
                        {
                            checkit = 10; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#TC:3"))
                        {
                            checkit = 150; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 10;
                        return;
                    }
                }
                else if (checkit == 9)
                {
                    // "#CS" replies at exactly 9, with 10 ticks.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#CS:1"))
                        {
                            checkit = 11;
                            return;
                        }
                        else if (readingval.Text.Contains("#CS:2"))
                        {
                            checkit = 12; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                    else
                    {
                        checkit = 12;
                        return;
                    }
                }
                else if (checkit == 18)
                {
                    // "#GT" replies at exactly 18; other text containing "#GT" sets 100.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#GT:1"))
                        {
                            checkit = 19;
                            return;
                        }
                        else if (readingval.Text.Contains("#GT:2"))
                        {
                            checkit = 20; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#GT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 20;
                        return;
                    }

                }
                else if (checkit == 20)
                {
                    // "#ST" replies at exactly 20.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#ST:1"))
                        {
                            checkit = 21;
                            return;
                        }
                        else if (readingval.Text.Contains("#ST:2"))
                        {
                            checkit = 22; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }
                    }
                    else
                    {
                        checkit = 22;
                        return;
                    }

                }
                else if (checkit == 21)
                {
                    // "#TP" replies at exactly 21.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#TP:1"))
                        {
                            checkit = 23;
                            return;
                        }
                        else if (readingval.Text.Contains("#TP:2"))
                        {
                            checkit = 24; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                    else
                    {
                        checkit = 24;
                        return;
                    }
                }
                else if (checkit == 23)
                {
                    // "#SM" replies at exactly 23.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#SM:1"))
                        {
                            checkit = 25;
                            return;
                        }
                        else if (readingval.Text.Contains("#SM:2"))
                        {
                            checkit = 26; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                    else
                    {
                        checkit = 26;
                        return;
                    }
                }
                else if (checkit == 25)
                {
                    // "#SP" replies at exactly 25.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#SP:1"))
                        {
                            checkit = 27;
                            return;
                        }
                        else if (readingval.Text.Contains("#SP:2"))
                        {
                            checkit = 28; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                    else
                    {
                        checkit = 28;
                        return;
                    }
                }
                else if (checkit == 27)
                {
                    // "#AS" replies at exactly 27.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#AS:1"))
                        {
                            checkit = 29;
                            return;
                        }
                        else if (readingval.Text.Contains("#AS:2"))
                        {
                            checkit = 30; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                    else
                    {
                        checkit = 30;
                        return;
                    }
                }
                else if (checkit == 151)
                {
                    // "#AN" replies at exactly 151; this rule has no tick limit.
                    if (retryval < 10)
                    {
                        if (readingval.Text.Contains("#AN:1"))
                        {
                            checkit = 152;
                            return;
                        }
                        else if (readingval.Text.Contains("#AN:2"))
                        {
                            checkit = 153; //responded but returned error
                            return;
                        }
                        else if (readingval.Text.Contains("#CT"))
                        {
                            checkit = 100;//restart it
                            return;
                        }

                    }
                }
            }
            else if (whatdoin == 6)
            {
                //mnaking sure we're still talking
                retryval++;
                // Mode 6, used by testConnection; the 100 state works as in the other modes.
                if (checkit == 100)
                {
                    if (readingval.Text.Contains("#AK:1"))
                    {
                        checkit = 101;
                        readingval.Text = null;
                        return;
                    }
                    else if (readingval.Text.Contains("#AK:2"))
                    {
                        checkit = 102;
                        readingval.Text = null;
                        return;
                    }
                }
                else
                {
                    // 180 ticks, about 90 s, tested before the reply text; "#TC:3" is treated the
                    // same as "#TC:2".
                    if (retryval < 180)
                    {
                        if (checkit < 1)
                        {
                            if (readingval.Text.Contains("#TC:1"))
                            {
                                checkit = 1;
                                return;
                            }
                            else if (readingval.Text.Contains("#TC:2"))
                            {
                                checkit = 2; //responded but returned error
                                return;
                            }
                            else if (readingval.Text.Contains("#TC:3"))
                            {
                                //potential DHCP issue
                                checkit = 2;
                                return;
                            }
                            else if (readingval.Text.Contains("#CT"))
                            {
                                checkit = 100;//restart it
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Past the limit checkit becomes 2 without a return, which has the same
                        // effect since nothing follows.
                        checkit = 2;
                    }
                }
            }
        }

        /// <summary>
        /// SerialPort raises this on a worker thread, so the read is handed to the UI thread with
        /// BeginInvoke instead of touching readingval here. BeginInvoke does not wait; the bytes
        /// are read later on the UI thread, inside the DoEvents loop of the waiting method.
        /// Exceptions, such as the one BeginInvoke throws when the box has no window handle, are
        /// ignored.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                readingval.BeginInvoke(new myDelegate(myMethod), null);
            } catch 
            {
            }
        }
        /// <summary>
        /// Parameterless delegate type used to queue myMethod on the UI thread.
        /// </summary>
        public delegate void myDelegate();
        /// <summary>
        /// Appends whatever has arrived so far to readingval. Text builds up until a method clears
        /// the box, so the tick's Contains tests also find replies that come in several pieces.
        /// Read errors, for example after the port is closed, are ignored.
        /// </summary>
        public void myMethod()
        {
            try
            {
                readingval.AppendText(serialPort1.ReadExisting());
            }
            catch { }

        }

        /// <summary>
        /// Setting 200 ends any wait still spinning in a method; the port is then emptied and
        /// closed, with errors ignored.
        /// </summary>
        private void serialportform_FormClosing(object sender, FormClosingEventArgs e)
        {
            checkit = 200;
            try
            {
                if (serialPort1.IsOpen)
                {
                    serialPort1.DiscardInBuffer();
                    serialPort1.DiscardOutBuffer();
                    serialPort1.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops polling and sets checkit to 200, which ends the current wait, then starts
        /// resetTimer to clear the request after 2 s.
        /// </summary>
        private void cancelit_CheckedChanged(object sender, EventArgs e)
        {
            if (cancelit.Checked)
            {
                checktimer.Enabled = false;
                checkit = 200;
                resetTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Fires once, 2000 ms after a cancel: it stops itself, unticks the box (the handler
        /// ignores the unchecked state) and puts checkit back to 0.
        /// </summary>
        private void resetTimer_Tick(object sender, EventArgs e)
        {
            resetTimer.Enabled = false;
            cancelit.Checked = false;
            checkit = 0;
        }
    }
}
