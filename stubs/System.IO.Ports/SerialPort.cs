// Stand-in for System.IO.Ports.SerialPort, compiled into 004 off Windows only: Mono's SerialPort
// never raises DataReceived and cannot open a pty. This one opens the tty (a socat pty link in
// tests) without blocking, polls it and raises DataReceived when bytes arrive. Only the members
// 004 calls are here.
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace System.IO.Ports
{
    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPort : Component
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;

        [DllImport("libc", EntryPoint = "open", SetLastError = true)]
        static extern int sys_open(string path, int flags);
        [DllImport("libc", EntryPoint = "close")]
        static extern int sys_close(int fd);
        [DllImport("libc", EntryPoint = "read")]
        static extern IntPtr sys_read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", EntryPoint = "write")]
        static extern IntPtr sys_write(int fd, byte[] buffer, IntPtr count);

        readonly StringBuilder received = new StringBuilder();
        int fd = -1;
        Thread poller;

        public event SerialDataReceivedEventHandler DataReceived;

        public string PortName { get; set; }
        public string NewLine { get; set; }

        public bool IsOpen
        {
            get { return fd >= 0; }
        }

        public SerialPort()
        {
            // Defaults to /dev/ttyS0, where the framework class defaults to COM1.
            PortName = "/dev/ttyS0";
            NewLine = "\n";
        }

        public SerialPort(IContainer container) : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// The tty devices of this machine; a port name may also be any tty path.
        /// </summary>
        public static string[] GetPortNames()
        {
            return Array.FindAll(Directory.GetFiles("/dev", "tty*"), IsSerialName);
        }

        static bool IsSerialName(string path)
        {
            string name = Path.GetFileName(path);
            return name.StartsWith("ttyS") || name.StartsWith("ttyUSB") || name.StartsWith("ttyACM");
        }

        public void Open()
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("The port is already open.");
            }
            string path = PortName.StartsWith("/") ? PortName : "/dev/" + PortName;
            int handle = sys_open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (handle < 0)
            {
                throw new IOException("Cannot open " + path + " (errno " + Marshal.GetLastWin32Error() + ")");
            }
            fd = handle;
            poller = new Thread(() => Poll(handle)) { IsBackground = true };
            poller.Start();
        }

        void Poll(int handle)
        {
            byte[] buffer = new byte[1024];
            while (fd == handle)
            {
                int n = (int)sys_read(handle, buffer, (IntPtr)buffer.Length);
                if (n > 0)
                {
                    lock (received)
                    {
                        received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    }
                    SerialDataReceivedEventHandler handler = DataReceived;
                    if (handler != null)
                    {
                        handler(this, new SerialDataReceivedEventArgs());
                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }
        }

        public void Close()
        {
            int handle = fd;
            fd = -1;
            if (handle >= 0)
            {
                if (poller != null && poller != Thread.CurrentThread)
                {
                    poller.Join();
                }
                sys_close(handle);
            }
        }

        public string ReadExisting()
        {
            lock (received)
            {
                string text = received.ToString();
                received.Length = 0;
                return text;
            }
        }

        public void WriteLine(string text)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("The port is closed.");
            }
            byte[] bytes = Encoding.ASCII.GetBytes(text + NewLine);
            sys_write(fd, bytes, (IntPtr)bytes.Length);
        }

        public void DiscardInBuffer()
        {
            ReadExisting();
        }

        /// <summary>
        /// Empty, unlike the framework class, which drops bytes still waiting in the driver's
        /// output buffer.
        /// </summary>
        public void DiscardOutBuffer()
        {
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }
    }
}
