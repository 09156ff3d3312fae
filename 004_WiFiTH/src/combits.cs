using System.IO.Ports;

namespace WiFi_TH
{
    static class combits
    {
        /// <summary>
        /// Opens sp on port with the port's default line settings. Returns 1 when it is open and
        /// 0 when the port cannot be opened.
        /// </summary>
        public static int initialiseComm(string port, SerialPort sp)
        {
            try
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                }
                sp.PortName = port;
                sp.Open();
                return sp.IsOpen ? 1 : 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
