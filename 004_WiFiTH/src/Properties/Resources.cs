using System.Drawing;

namespace WiFi_TH.Properties
{
    /// <summary>
    /// Images embedded from the Resources folder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap backgroundbig
        {
            get
            {
                return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("backgroundbig.png"));
            }
        }
    }
}
