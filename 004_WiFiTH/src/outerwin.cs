/*
 * Hosts every page of the program as a full-size MDI child inside one fixed dialog window, opening
 * pages through show methods and closing them through hide methods. Load connects to the data file
 * through databits, fills Config, picks the decimal separator, rebuilds the temp folder, clears
 * sensor sync flags and then opens the start page with its UDP listener. Most show methods also
 * add a key to globalclass.openforms, and cancelit, cancelit1 and closeit walk that list newest
 * first to call the matching hide method before resetglobs empties it. A FormFreezer held in
 * formFreezer is unfrozen and cleared at the end of each teardown, and fftimeout unfreezes it if
 * it ticks while a teardown is still running. Closing runs through closetimer and FormClosing,
 * which saves the config and closes the data file.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;

namespace WiFi_TH
{
    public partial class outerwin : Form
    {
        /// <summary>
        /// Each page field holds the latest instance made by its show method; the hide methods
        /// Close and Dispose that instance but leave the field pointing at it, so a later hide
        /// without a new show acts on a disposed form.
        /// </summary>
        private startpage sp;
        private connect con;
        private networks net;
        private settings set;
        private sensorset senset;
        private sensorset2 senset2;
        private sensorset_tc sensettc;
        private success suc;
        private final fin;
        private sensorlist exist;
        private modal md;
        private wifisettings wifis;
        private wifisensorset wifiset1;
        private wifisensorset2 wifiset2;
        private wifisensorset_tc wifiset_tc;
        private wifisuccess wsuc;
        /// <summary>
        /// Joined to Config.softwarename with a space to form the window title in Load.
        /// </summary>
        private string versionno = "0.27.33";
        /// <summary>
        /// Data-file object shared by Load and FormClosing: getdata decides whether startup goes
        /// on, populateConfig fills Config, and saveconfig then closedata run when the window
        /// closes.
        /// </summary>
        private databits d = new databits();
        private serialportform sport;
        private NewUDPListener udpl;
        /// <summary>
        /// Set by showdaterange; cancelit, cancelit1, closeit and FormClosing call Unfreeze(true)
        /// on it and set it back to null, while fftimeout_Tick unfreezes it without clearing it.
        /// </summary>
        public FormFreezer formFreezer;
        private daterange drange;
        public FormFreezer loadff;
        /// <summary>
        /// Set only by loadUpdate, so FormClosing skips the sleep-mode notice when the window is
        /// closing for the updater.
        /// </summary>
        private bool hidemess;

        public outerwin()
        {
            InitializeComponent();
            // Enables double-buffered painting done only during WM_PAINT, which cuts flicker when
            // the form redraws.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// When NativeMethods.WM_SHOWME arrives the window is restored and raised; that message,
        /// like every other one, still goes on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                ShowMe();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Restores a minimized window, then brings it to the front without leaving it pinned
        /// there.
        /// </summary>
        private void ShowMe()
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            // Setting TopMost to true lifts the window above others; putting the saved value back
            // afterwards keeps the earlier always-on-top setting.
            bool top = TopMost;
            TopMost = true;
            TopMost = top;
        }

        private void outerwin_Load(object sender, EventArgs e)
        {
            // The MDI area is an MdiClient inside Controls; the cast throws for any other control
            // and the empty catch skips it, so only the MdiClient takes the form's grey back
            // colour.
            foreach (Control c in this.Controls)
            {
                try
                {
                    MdiClient mdi = (MdiClient)c;
                    mdi.BackColor = this.BackColor;
                }
                catch
                { }
            }
            // Clears the shared password and the date-range flag before any page can open.
            globalclass.password = "";
            globalclass.inDates = false;
            // Border width is half the gap between outer and client width; the title bar height is
            // the rest of the height gap. Example: Width 820 and client width 804 give bwidth 8;
            // Height 529 and client height 491 give tbar 529 - 491 - 8 = 30.
            globalclass.bwidth = (this.Width - this.ClientSize.Width) / 2;
            globalclass.tbar = this.Height - this.ClientSize.Height - globalclass.bwidth;
            // All startup work depends on the data file; when getdata returns false only the error
            // message and the delayed close below run.
            if (d.getdata())
            {
                d.populateConfig();
                this.Icon = Config.getIcon();
                this.Text = Config.softwarename + " " + versionno;
                // The temp folder sits under the user's Documents folder in a folder named after
                // Config.softwarename.
                string dircreate = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + Config.softwarename + "\\temp";
                // The text of the testnum value from testdec decides the separator kept in
                // checknum: "," when the text contains a comma, "." otherwise. The query must
                // return a value, since ToString is called on ExecuteScalar's result.
                OleDbCommand cmd = new OleDbCommand("SELECT testnum from testdec", globalclass.dbconn);
                globalclass.checknum = cmd.ExecuteScalar().ToString();
                cmd.Dispose();
                if (globalclass.checknum.Contains(","))
                {
                    globalclass.checknum = ",";
                }
                else
                {
                    globalclass.checknum = ".";
                }
                globalclass.temppath = dircreate;
                // An existing temp folder is deleted with its contents; otherwise the parent
                // folder is made if absent. Either way dircreate ends as the temp path, so the
                // CreateDirectory below leaves an empty temp folder. Any failure is swallowed and
                // startup continues.
                try
                {
                    if (Directory.Exists(dircreate))
                    {
                        Directory.Delete(dircreate, true);
                    }
                    else
                    {
                        try
                        {
                            dircreate = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + Config.softwarename;
                            if (!Directory.Exists(dircreate))
                            {
                                Directory.CreateDirectory(dircreate);
                            }
                            dircreate = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + Config.softwarename + "\\temp";
                        }
                        catch
                        { }
                    }
                }
                catch
                {
                }
                // CreateDirectory also builds missing parent folders and does nothing if the
                // folder already exists.
                try
                {
                    Directory.CreateDirectory(dircreate);
                }
                catch
                {
                }
                // Starts with no registered pages and no port.
                resetglobs();
                try
                {
                    // Clears insync on every sensor row and turns updated value 2 into 1; a
                    // database error here is ignored and startup continues.
                    cmd = new OleDbCommand("UPDATE sensors set insync = 0", globalclass.dbconn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    cmd = new OleDbCommand("UPDATE sensors set updated = 1 where updated = 2", globalclass.dbconn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch { }
                // Only the first line of datapath.ini beside the executable becomes datacopypath;
                // a missing file gives an empty string, and an empty file gives null from
                // ReadLine.
                if (File.Exists(Application.StartupPath + "\\datapath.ini"))
                {
                    StreamReader sr = new StreamReader(Application.StartupPath + "\\datapath.ini");
                    globalclass.datacopypath = sr.ReadLine();
                    sr.Close();
                    sr.Dispose();
                }
                else
                {
                    globalclass.datacopypath = "";
                }
                // Reached only after a successful getdata, so pages never open without the data
                // file.
                showstartpage();
            }
            else
            {
                MessageBox.Show("Error connecting to data file, please restart and try again", "Error Connecting", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Exit is left to the 200 ms closetimer tick so Load returns before
                // the window closes.
                closetimer.Enabled = true;
            }
        }

        /// <summary>
        /// The listener is an MDI child placed at the client's top-left corner and sent behind the
        /// other children; it is not added to openforms, so the teardown loops never close it.
        /// </summary>
        public void showlistener()
        {
            udpl = new NewUDPListener(this);
            udpl.MdiParent = this;
            udpl.Left = 0;
            udpl.Top = 0;
            udpl.Show();
            // SendToBack runs after Show so pages opened later stay above the listener.
            udpl.SendToBack();
        }

        /// <summary>
        /// Closes and disposes the current listener and, when restartit is true, builds a fresh one
        /// through showlistener.
        /// </summary>
        public void hidelistener(Boolean restartit)
        {
            try
            {
                udpl.Close();
            } catch { 
            }
            // Dispose sits outside the try, so it runs even when Close throws.
            udpl.Dispose();
            if (restartit)
            {
                showlistener();
            }
        }

        public void restartlistener()
        {
        }

        /// <summary>
        /// Opens the listener before the start page. Pages are sized 4 pixels smaller than the
        /// client area each way; SizeChanged keeps this only for the start page.
        /// </summary>
        public void showstartpage()
        {
            showlistener();
            sp = new startpage(this);
            sp.MdiParent = this;
            // Example: with the designer's client size 814 x 501, a page becomes 810 x 497.
            sp.Width = this.ClientSize.Width - 4;
            sp.Height = this.ClientSize.Height - 4;
            sp.Show();
        }

        /// <summary>
        /// The listener goes away with the start page; failures closing it are swallowed so the
        /// start page still closes.
        /// </summary>
        public void hidestartpage()
        {
            try
            {
                udpl.Close();
                udpl.Dispose();
            }
            catch
            { }
            sp.Close();
            sp.Dispose();

        }

        /// <summary>
        /// hideexisting runs first, so the sensor list must already have been shown;
        /// hidewifisettings brings the list back through showexisting.
        /// </summary>
        public void showwifisettings()
        {
            hideexisting();
            wifis = new wifisettings(this);
            wifis.MdiParent = this;
            wifis.Width = this.ClientSize.Width - 4;
            wifis.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("wifi");
            wifis.Show();
        }

        public void hidewifisettings()
        {
            wifis.Close();
            wifis.Dispose();
            showexisting();
        }

        /// <summary>
        /// Only the exact text EL-WIFI-TC picks the TC page; both pages register the same key,
        /// which hidewifisensorset handles by closing both.
        /// </summary>
        public void showwifisensorset()
        {
            if (globalclass.sensortype == "EL-WIFI-TC")
            {
                wifiset_tc = new wifisensorset_tc(this);
                wifiset_tc.MdiParent = this;
                wifiset_tc.Width = this.ClientSize.Width - 4;
                wifiset_tc.Height = this.ClientSize.Height - 4;
                globalclass.openforms.Add("wifisensorset");
                wifiset_tc.Show();
            }
            else
            {
                wifiset1 = new wifisensorset(this);
                wifiset1.MdiParent = this;
                wifiset1.Width = this.ClientSize.Width - 4;
                wifiset1.Height = this.ClientSize.Height - 4;
                globalclass.openforms.Add("wifisensorset");
                wifiset1.Show();
            }
        }

        /// <summary>
        /// Each page has its own try, so a page never made this run, or already closed, does not
        /// stop the other from closing.
        /// </summary>
        public void hidewifisensorset()
        {
            try
            {
                wifiset1.Close();
                wifiset1.Dispose();
            }
            catch
            { }
            try
            {
                wifiset_tc.Close();
                wifiset_tc.Dispose();
            }
            catch
            { }
        }

        /// <summary>
        /// Freezes this form through a new FormFreezer before the page opens and keeps it in
        /// formFreezer for later unfreezing.
        /// </summary>
        public void showdaterange(long sensorid)
        {
            formFreezer = new FormFreezer(this, this, true);
            formFreezer.Freeze();
            drange = new daterange(this,sensorid);
            drange.MdiParent = this;
            drange.Width = this.ClientSize.Width - 4;
            drange.Height = this.ClientSize.Height - 4;
            // While inDates is true, FormClosing closes this page instead of the program.
            globalclass.inDates = true;
            globalclass.openforms.Add("daterange");
            drange.Show();
        }

        /// <summary>
        /// Does not unfreeze formFreezer; cancelit, cancelit1, closeit and FormClosing do that
        /// after calling it.
        /// </summary>
        public void hidedaterange()
        {
            drange.Close();
            globalclass.inDates = false;
            drange.Dispose();
        }

        public void showwifisensorset2()
        {
            wifiset2 = new wifisensorset2(this);
            wifiset2.MdiParent = this;
            wifiset2.Width = this.ClientSize.Width - 4;
            wifiset2.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("wifisensorset2");
            wifiset2.Show();
        }

        public void hidewifisensorset2()
        {
            wifiset2.Close();
            wifiset2.Dispose();
        }

        public void showwifisuccess()
        {
            wsuc = new wifisuccess(this);
            wsuc.MdiParent = this;
            wsuc.Width = this.ClientSize.Width - 4;
            wsuc.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("wifisuccess");
            wsuc.Show();
        }

        public void hidewifisuccess()
        {
            wsuc.Close();
            wsuc.Dispose();
        }

        /// <summary>
        /// Not added to openforms, so the teardown loops leave it open; only hidemodal closes it.
        /// </summary>
        public void showmodal()
        {
            md = new modal();
            md.MdiParent = this;
            md.Width = this.ClientSize.Width - 4;
            md.Height = this.ClientSize.Height - 4;
            md.Show();
        }

        public void hidemodal()
        {
            md.Close();
            md.Dispose();
        }

        /// <summary>
        /// The serial port form is made first because connect, and later networks, settings and
        /// success, take it in their constructors. Only con is registered, so hideserial closes the
        /// port form separately.
        /// </summary>
        public void showconnect()
        {
            sport = new serialportform(this);
            sport.MdiParent = this;
            sport.Left = 0;
            sport.Top = 0;
            sport.Show();
            con = new connect(this,sport);
            con.MdiParent = this;
            con.Width = this.ClientSize.Width - 4;
            con.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("con");
            con.Show();
        }

        /// <summary>
        /// hideserial runs first, so the port form closes before the connect page.
        /// </summary>
        public void hideconnect()
        {
            hideserial();
            con.Close();
            con.Dispose();
        }

        /// <summary>
        /// Errors are swallowed so this can run when the port form was never made or is already
        /// closed; the teardowns call it before their loop and hideconnect calls it again.
        /// </summary>
        public void hideserial()
        {
            try
            {
                sport.Close();
                sport.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Uses sport and con from the latest showconnect, so showconnect must run before this.
        /// </summary>
        public void shownetworks()
        {
            net = new networks(this,sport,con);
            net.MdiParent = this;
            net.Width = this.ClientSize.Width - 4;
            net.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("net");
            net.Show();
        }

        public void hidenetworks()
        {
            net.Close();
            net.Dispose();
        }

        /// <summary>
        /// Shares the port form from showconnect.
        /// </summary>
        public void showsettings()
        {
            set = new settings(this,sport);
            set.MdiParent = this;
            set.Width = this.ClientSize.Width - 4;
            set.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("set");
            set.Show();
        }

        public void hidesettings()
        {
            set.Close();
            set.Dispose();
        }

        /// <summary>
        /// When Config.hideSection(10) is true the temperature page is skipped and its alarm
        /// globals zeroed; otherwise one of two temperature pages opens under the key senset.
        /// </summary>
        public void showsensorset()
        {
            if (Config.hideSection(10))
            {
                globalclass.tempminalarm = 0;
                globalclass.tempmaxalarm = 0;
                globalclass.tempalarmhold = 0;
                // Example: sensortype EL-WiFi-TP goes straight to the success page, while any type
                // outside these four goes to showsensorset2, which may skip again.
                if (globalclass.sensortype == "EL-WiFi-TP" || globalclass.sensortype == "EL-WiFi-T" || globalclass.sensortype == "EL-WiFi-TP+" || globalclass.sensortype == "EL-WiFi-T+")
                {
                    showsuccess();
                }
                else
                {
                    showsensorset2();
                }
            }
            else
            {
                // Matches EL-WiFi-TC with this exact casing; every other type gets the plain
                // sensorset page.
                if (globalclass.sensortype == "EL-WiFi-TC")
                {
                    sensettc = new sensorset_tc(this);
                    sensettc.MdiParent = this;
                    sensettc.Width = this.ClientSize.Width - 4;
                    sensettc.Height = this.ClientSize.Height - 4;
                    globalclass.openforms.Add("senset");
                    sensettc.Show();
                }
                else
                {
                    senset = new sensorset(this);
                    senset.MdiParent = this;
                    senset.Width = this.ClientSize.Width - 4;
                    senset.Height = this.ClientSize.Height - 4;
                    globalclass.openforms.Add("senset");
                    senset.Show();
                }
            }
        }

        /// <summary>
        /// Each page sits in its own try, as in hidewifisensorset, so whichever page is not open
        /// does not stop the other.
        /// </summary>
        public void hidesensorset()
        {
            try
            {
                sensettc.Close();
                sensettc.Dispose();
            }
            catch {
            }
            try
            {
                senset.Close();
                senset.Dispose();
            }
            catch { 
            }
        }

        /// <summary>
        /// When Config.hideSection(11) is true the humidity alarm globals are zeroed and the flow
        /// moves on to the success page without registering senset2.
        /// </summary>
        public void showsensorset2()
        {
            if (Config.hideSection(11))
            {
                globalclass.humidminalarm = 0;
                globalclass.humidmaxalarm = 0;
                globalclass.humidalarmhold = 0;
                showsuccess();
                return;
            }
            senset2 = new sensorset2(this);
            senset2.MdiParent = this;
            senset2.Width = this.ClientSize.Width - 4;
            senset2.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("senset2");
            senset2.Show();
        }

        public void hidesensorset2()
        {
            senset2.Close();
            senset2.Dispose();
        }

        /// <summary>
        /// Receives the port form from showconnect like settings and networks.
        /// </summary>
        public void showsuccess()
        {
            suc = new success(this,sport);
            suc.MdiParent = this;
            suc.Width = this.ClientSize.Width - 4;
            suc.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("suc");
            suc.Show();
        }

        public void hidesuccess()
        {
            suc.Close();
            suc.Dispose();
        }

        public void showfinal()
        {
            fin = new final(this);
            fin.MdiParent = this;
            fin.Width = this.ClientSize.Width - 4;
            fin.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("fin");
            fin.Show();
        }

        public void hidefinal()
        {
            fin.Close();
            fin.Dispose();
        }

        /// <summary>
        /// Opens the sensor list under the key exist; hideexisting and showwifisettings need it to
        /// exist.
        /// </summary>
        public void showexisting()
        {
            exist = new sensorlist(this);
            exist.MdiParent = this;
            exist.Width = this.ClientSize.Width - 4;
            exist.Height = this.ClientSize.Height - 4;
            globalclass.openforms.Add("exist");
            exist.Show();
        }

        /// <summary>
        /// Fails if showexisting never ran, since exist would still be null.
        /// </summary>
        public void hideexisting()
        {
            exist.Close();
            exist.Dispose();
        }

        /// <summary>
        /// Asks for confirmation only when pages are registered and returns false only on a No
        /// answer; No is the default button. With nothing open it returns true without asking.
        /// Every path unfreezes and clears formFreezer.
        /// </summary>
        public bool cancelit()
        {
            if (globalclass.openforms.Count > 0)
            {
                // fftimeout starts here and stops at the end, so it ticks only if the teardown
                // lets messages run for 2 seconds.
                if (MessageBox.Show("Are you sure you want to cancel the current configuration?", "Ok To Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    fftimeout.Enabled = true;
                    hideserial();
                    // Walks from the end so pages close newest first. The hide methods do not
                    // remove entries; resetglobs clears the list afterwards. Unknown keys are
                    // skipped, and a key registered twice gets its hide method called twice.
                    for (int c = globalclass.openforms.Count - 1; c >= 0; c--)
                    {
                        if ((string)globalclass.openforms[c] == "con")
                        {
                            this.hideconnect();
                        }
                        else if ((string)globalclass.openforms[c] == "net")
                        {
                            this.hidenetworks();
                        }
                        else if ((string)globalclass.openforms[c] == "set")
                        {
                            this.hidesettings();
                        }
                        else if ((string)globalclass.openforms[c] == "senset")
                        {
                            this.hidesensorset();
                        }
                        else if ((string)globalclass.openforms[c] == "senset2")
                        {
                            this.hidesensorset2();
                        }
                        else if ((string)globalclass.openforms[c] == "suc")
                        {
                            this.hidesuccess();
                        }
                        else if ((string)globalclass.openforms[c] == "fin")
                        {
                            this.hidefinal();
                        }
                        else if ((string)globalclass.openforms[c] == "exist")
                        {
                            this.hideexisting();
                        }
                        else if ((string)globalclass.openforms[c] == "wifi")
                        {
                            this.hidewifisettings();
                        }
                        else if ((string)globalclass.openforms[c] == "wifisensorset")
                        {
                            this.hidewifisensorset();
                        }
                        else if ((string)globalclass.openforms[c] == "wifisensorset2")
                        {
                            this.hidewifisensorset2();
                        }
                        else if ((string)globalclass.openforms[c] == "wifisuccess")
                        {
                            this.hidewifisuccess();
                        }
                        else if ((string)globalclass.openforms[c] == "daterange")
                        {
                            this.hidedaterange();
                        }
                    }
                    // Empties openforms and clears commport once every page is closed.
                    resetglobs();
                    if (formFreezer != null)
                    {
                        formFreezer.Unfreeze(true);
                        formFreezer = null;
                    }
                    fftimeout.Enabled = false;
                }
                else
                {
                    if (formFreezer != null)
                    {
                        formFreezer.Unfreeze(true);
                        formFreezer = null;
                    }
                    return false;
                }
            }
            // Reached when nothing was registered or after a confirmed teardown.
            if (formFreezer != null)
            {
                formFreezer.Unfreeze(true);
                formFreezer = null;
            }
            return true;
        }

        /// <summary>
        /// Works as cancelit but also reopens the sensor list whenever it returns true, including
        /// when nothing was open and no question was asked.
        /// </summary>
        public bool cancelit1()
        {
            if (globalclass.openforms.Count > 0)
            {
                if (MessageBox.Show("Are you sure you want to cancel the current configuration?", "Ok To Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    fftimeout.Enabled = true;
                    hideserial();
                    for (int c = globalclass.openforms.Count - 1; c >= 0; c--)
                    {
                        if ((string)globalclass.openforms[c] == "con")
                        {
                            this.hideconnect();
                        }
                        else if ((string)globalclass.openforms[c] == "net")
                        {
                            this.hidenetworks();
                        }
                        else if ((string)globalclass.openforms[c] == "set")
                        {
                            this.hidesettings();
                        }
                        else if ((string)globalclass.openforms[c] == "senset")
                        {
                            this.hidesensorset();
                        }
                        else if ((string)globalclass.openforms[c] == "senset2")
                        {
                            this.hidesensorset2();
                        }
                        else if ((string)globalclass.openforms[c] == "suc")
                        {
                            this.hidesuccess();
                        }
                        else if ((string)globalclass.openforms[c] == "fin")
                        {
                            this.hidefinal();
                        }
                        else if ((string)globalclass.openforms[c] == "exist")
                        {
                            this.hideexisting();
                        }
                        else if ((string)globalclass.openforms[c] == "wifi")
                        {
                            this.hidewifisettings();
                        }
                        else if ((string)globalclass.openforms[c] == "wifisensorset")
                        {
                            this.hidewifisensorset();
                        }
                        else if ((string)globalclass.openforms[c] == "wifisensorset2")
                        {
                            this.hidewifisensorset2();
                        }
                        else if ((string)globalclass.openforms[c] == "wifisuccess")
                        {
                            this.hidewifisuccess();
                        }
                        else if ((string)globalclass.openforms[c] == "daterange")
                        {
                            this.hidedaterange();
                        }
                    }
                    resetglobs();
                    if (formFreezer != null)
                    {
                        formFreezer.Unfreeze(true);
                        formFreezer = null;
                    }
                    fftimeout.Enabled = false;
                }
                else
                {
                    if (formFreezer != null)
                    {
                        formFreezer.Unfreeze(true);
                        formFreezer = null;
                    }
                    return false;
                }
            }
            if (formFreezer != null)
            {
                formFreezer.Unfreeze(true);
                formFreezer = null;
            }
            // Skipped on a No answer, which returns false earlier and leaves the current pages
            // open.
            showexisting();
            return true;
        }

        /// <summary>
        /// closeit always returns true, so the sensor list always reopens and this always returns
        /// true.
        /// </summary>
        public bool closewifi()
        {
            if (closeit())
            {
                showexisting();
            }
            return true;
        }

        /// <summary>
        /// Tears down every registered page like cancelit but asks nothing, and also clears
        /// macaddress and restores the default cursor; it returns true on every path.
        /// </summary>
        public bool closeit()
        {
            fftimeout.Enabled = true;
            if (globalclass.openforms.Count > 0)
            {
                hideserial();
                for (int c = globalclass.openforms.Count - 1; c >= 0; c--)
                {
                    if ((string)globalclass.openforms[c] == "con")
                    {
                        this.hideconnect();
                    }
                    else if ((string)globalclass.openforms[c] == "net")
                    {
                        this.hidenetworks();
                    }
                    else if ((string)globalclass.openforms[c] == "set")
                    {
                        this.hidesettings();
                    }
                    else if ((string)globalclass.openforms[c] == "senset")
                    {
                        this.hidesensorset();
                    }
                    else if ((string)globalclass.openforms[c] == "senset2")
                    {
                        this.hidesensorset2();
                    }
                    else if ((string)globalclass.openforms[c] == "suc")
                    {
                        this.hidesuccess();
                    }
                    else if ((string)globalclass.openforms[c] == "fin")
                    {
                        this.hidefinal();
                    }
                    else if ((string)globalclass.openforms[c] == "exist")
                    {
                        this.hideexisting();
                    }
                    else if ((string)globalclass.openforms[c] == "wifi")
                    {
                        this.hidewifisettings();
                    }
                    else if ((string)globalclass.openforms[c] == "wifisensorset")
                    {
                        this.hidewifisensorset();
                    }
                    else if ((string)globalclass.openforms[c] == "wifisensorset2")
                    {
                        this.hidewifisensorset2();
                    }
                    else if ((string)globalclass.openforms[c] == "wifisuccess")
                    {
                        this.hidewifisuccess();
                    }
                    else if ((string)globalclass.openforms[c] == "daterange")
                    {
                        this.hidedaterange();
                    }
                }
                resetglobs();
            }
            // Cleared whether or not any page was open.
            globalclass.macaddress = "";
            fftimeout.Enabled = false;
            if (formFreezer != null)
            {
                formFreezer.Unfreeze(true);
                formFreezer = null;
            }
            // Resets the cursor so a wait cursor set elsewhere does not stay after teardown.
            this.Cursor = Cursors.Default;
            return true;
        }

        /// <summary>
        /// Closes all pages, starts FieldUpdate.exe from the program folder and then closes the
        /// program; a failed launch shows a message but the close still goes ahead.
        /// </summary>
        public void loadUpdate()
        {
            if (closeit())
            {
                try
                {
                    Process.Start(Application.StartupPath + "\\FieldUpdate.exe");
                }
                catch
                {
                    MessageBox.Show("Error launching update program, please use the shortcut within your start menu to load the updater", "Error Loading Updater", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Suppresses the sleep-mode notice, then lets closetimer close the window on its
                // next tick.
                hidemess = true;
                closetimer.Enabled = true;
            }
        }

        /// <summary>
        /// Called at startup and after each teardown.
        /// </summary>
        public void resetglobs()
        {
            globalclass.openforms.Clear();
            globalclass.commport = null;
        }

        /// <summary>
        /// The timer is disabled first so it fires only once.
        /// </summary>
        private void closetimer_Tick(object sender, EventArgs e)
        {
            closetimer.Enabled = false;
            // Closing the main window closes its pages first, the listener among them, while the
            // data file is still open; Application.Exit would close the main window first.
            this.Close();
        }

        /// <summary>
        /// If the date range is open, closing is cancelled and only that page closes; since
        /// hidedaterange sets inDates back to false, a second close goes through.
        /// </summary>
        private void outerwin_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (globalclass.inDates)
            {
                this.hidedaterange();
                // As in cancelit: the list under the page takes input again.
                if (formFreezer != null)
                {
                    formFreezer.Unfreeze(true);
                    formFreezer = null;
                }
                e.Cancel = true;
            }
            else
            {
                if (!hidemess)
                {
                    MessageBox.Show("Closing the software will put sensors into sleep mode. They will awake again when the software is re-opened, no readings will be lost.", "Closing Software", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // sensorview is set back to normal before saveconfig stores the config, and the
                // data file is closed last.
                globalclass.sensorview = "normal";
                d.saveconfig();
                d.closedata();
            }
        }

        /// <summary>
        /// Leaves formFreezer set, so the teardown that started the timer still unfreezes it again
        /// and clears it.
        /// </summary>
        private void fftimeout_Tick(object sender, EventArgs e)
        {
            if (formFreezer != null)
            {
                formFreezer.Unfreeze(true);
            }
            fftimeout.Enabled = false;
        }

        /// <summary>
        /// Only the start page follows the new size; other pages keep the size they had when
        /// opened. Border and title bar sizes are recomputed as in Load.
        /// </summary>
        private void outerwin_SizeChanged(object sender, EventArgs e)
        {
            if (sp != null)
            {
                sp.Width = this.ClientSize.Width-4;
                sp.Height = this.ClientSize.Height-4;
            }
            // Same formula as Load; a change in window style or DPI can change these values.
            globalclass.bwidth = (this.Width - this.ClientSize.Width) / 2;
            globalclass.tbar = this.Height - this.ClientSize.Height - globalclass.bwidth;
        }

        /// <summary>
        /// Errors from disposing the timers' container are swallowed, so base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                try
                {
                    components.Dispose();
                }
                catch
                {
                }
            }
            base.Dispose(disposing);
        }
    }
}
