// Stand-in for FieldUpdate.exe, the maker's update program, which cannot be had here. 004's
// "Check for updates" starts it from its own folder and exits. It names the program beside it
// with that program's version, says that there is no update server here, and ends.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FieldUpdate
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            AssemblyName program = AssemblyName.GetAssemblyName(Path.Combine(Application.StartupPath, "WiFi_TH.exe"));
            MessageBox.Show("Started by " + program.Name + " " + program.Version.ToString(3) + ".\n\nThere is no update server here, so no update was looked for.", "FieldUpdate (stand-in)", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
