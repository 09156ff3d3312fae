/*
 * Builds the CSV for one sensor through globalclass.createCSV, which reports the file in
 * globalclass.CSVfilename. It shows that path and the span of readings, and passes the file to the
 * chart program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Exports one sensor's data as a CSV file (createCSV) and opens it in the chart program,
    /// LogViewer.exe beside this program.
    /// </summary>
    public partial class daterange : Form
    {
        private outerwin m_parent;

        public daterange(outerwin frm1, long sensorid)
        {
            InitializeComponent();
            m_parent = frm1;
            // Cleared first so a name left by an earlier export cannot pass as this one.
            globalclass.CSVfilename = "";
            if (!globalclass.createCSV((int)sensorid, true, false, false) || globalclass.CSVfilename == "")
            {
                filelabel.Text = "This sensor has no readings to export yet.";
                viewbutton.Enabled = false;
                return;
            }
            // Skip(1) drops the header line. The span uses the second comma-separated field of the
            // first and last rows; three data rows give "(3 readings)".
            string[] rows = File.ReadAllLines(globalclass.CSVfilename).Skip(1).ToArray();
            filelabel.Text = "The data is saved in " + globalclass.CSVfilename;
            if (rows.Length > 0)
            {
                spanlabel.Text = "From " + rows[0].Split(',')[1] + " to " + rows[rows.Length - 1].Split(',')[1] + " (" + rows.Length + " readings)";
            }
        }

        private void viewbutton_Click(object sender, EventArgs e)
        {
            try
            {
                // The path is quoted so a path with spaces arrives as one argument.
                ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(Application.StartupPath, "LogViewer.exe"), "\"" + globalclass.CSVfilename + "\"");
                psi.UseShellExecute = false;
                Process viewer = Process.Start(psi);
                // Waits up to 3 seconds on the UI thread. Only a nonzero exit within that time
                // counts as failure, and a viewer still running afterwards counts as started.
                if (viewer.WaitForExit(3000) && viewer.ExitCode != 0)
                {
                    throw new InvalidOperationException("it stopped with code " + viewer.ExitCode);
                }
            }
            catch (Exception ex)
            {
                // This also catches Process.Start throwing, for example when LogViewer.exe is
                // absent.
                statuslabel.Text = "The chart program could not be started (" + ex.Message + "). The file can be opened in it, or in a spreadsheet, by hand.";
            }
        }

        private void cancelbutton_Click(object sender, EventArgs e)
        {
            m_parent.cancelit();
        }
    }
}
