// Stand-in for a WiFi temperature/humidity sensor, a device that cannot be had here.
// Network half: sends message 1 (readings, battery only) and message 2 (alarm) to the listener
// and prints its reply (message 3, 4 or 5). Serial half: answers the USB set-up commands on the
// device end of a socat pty pair, and after a successful save sends its first reading.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SensorStandIn
{
    public class Sensor
    {
        public string Host = ConfigurationManager.AppSettings["host"];
        public int Port = Convert.ToInt32(ConfigurationManager.AppSettings["port"]);
        public ushort SamplePeriod = Convert.ToUInt16(ConfigurationManager.AppSettings["sampleperiod"]);
        public byte Rssi = Convert.ToByte(ConfigurationManager.AppSettings["rssi"]);
        public byte[] Mac;
        /// <summary>Product code as the #VR reply gives it, e.g. "0102".</summary>
        public string Product;
        byte messageNumber;

        public Sensor(string mac, string product)
        {
            Mac = mac.Split('.').Select(b => Convert.ToByte(b, 16)).ToArray();
            Product = product;
        }

        byte Code2 { get { return Convert.ToByte(Product.Substring(0, 2)); } }
        byte Code3 { get { return Convert.ToByte(Product.Substring(2, 2)); } }

        /// <summary>
        /// One sample in the product's format: temperature in °C, humidity in %.
        /// </summary>
        public byte[] Sample(double temperature, double humidity)
        {
            switch (Product)
            {
                case "0201": case "0401": case "0301":
                    return BitConverter.GetBytes((short)Math.Round(temperature * 10));
                case "0601": case "0701":
                    return BitConverter.GetBytes((short)Math.Round(temperature * 100));
                case "0801":
                    return BitConverter.GetBytes((short)Math.Round(temperature * 100)).Concat(BitConverter.GetBytes((short)Math.Round(humidity * 10))).ToArray();
                default:
                    return BitConverter.GetBytes((short)Math.Round(temperature * 10)).Concat(new byte[] { (byte)humidity, 0 }).ToArray();
            }
        }

        byte[] Header(byte type, uint status, int length)
        {
            byte[] p = new byte[length];
            p[0] = (byte)'C';
            p[1] = (byte)'T';
            p[2] = Code2;
            p[3] = Code3;
            Array.Copy(Mac, 0, p, 4, 6);
            p[10] = type;
            p[11] = messageNumber++;
            BitConverter.GetBytes(status).CopyTo(p, 12);
            return p;
        }

        /// <summary>
        /// Message 1. No samples means battery and probe state only; start 0 begins a new
        /// logging run. time is seconds since 1970 (local), 0 for "now".
        /// </summary>
        public byte[] Readings(uint status, uint start, int time, params double[][] samples)
        {
            byte[] data = samples.SelectMany(s => Sample(s[0], s.Length > 1 ? s[1] : 0)).ToArray();
            byte[] p = Header(1, status, 44 + data.Length);
            BitConverter.GetBytes(SamplePeriod).CopyTo(p, 28);
            p[30] = Rssi;
            BitConverter.GetBytes(start).CopyTo(p, 32);
            BitConverter.GetBytes(time).CopyTo(p, 36);
            BitConverter.GetBytes((ushort)samples.Length).CopyTo(p, 40);
            data.CopyTo(p, 44);
            return p;
        }

        /// <summary>
        /// Message 2: an alarm with the current reading.
        /// </summary>
        public byte[] Alarm(uint status, double temperature, double humidity)
        {
            byte[] p = Header(2, status, 44);
            Sample(temperature, humidity).CopyTo(p, 16);
            return p;
        }

        /// <summary>
        /// Sends a packet and returns the reply, or null when none comes within the timeout.
        /// </summary>
        public byte[] Send(byte[] packet, int timeoutMs)
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                udp.Client.ReceiveTimeout = timeoutMs;
                udp.Send(packet, packet.Length, Host, Port);
                try
                {
                    IPEndPoint from = null;
                    return udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        public static string Describe(byte[] reply)
        {
            if (reply == null)
            {
                return "no reply";
            }
            string text = "message " + reply[10] + " number " + reply[11] + " status 0x" + BitConverter.ToUInt32(reply, 12).ToString("X8") + " time " + BitConverter.ToInt32(reply, 20);
            if (reply.Length >= 46)
            {
                text += " name " + Encoding.ASCII.GetString(reply, 24, 12).TrimEnd('\0') + " period " + BitConverter.ToUInt16(reply, 36) + " txrate " + BitConverter.ToUInt16(reply, 38)
                    + " temphigh " + BitConverter.ToInt16(reply, 40) + " templow " + BitConverter.ToInt16(reply, 42) + " humidhigh " + reply[44] + " humidlow " + reply[45];
            }
            if (reply.Length >= 56)
            {
                text += " delays " + BitConverter.ToUInt16(reply, 46) + "," + BitConverter.ToUInt16(reply, 48) + "," + BitConverter.ToUInt16(reply, 50) + "," + BitConverter.ToUInt16(reply, 52) + " probe " + reply[54] + " audit " + reply[55];
            }
            return text;
        }

        // ---------------------------------------------------------------- serial half

        /// <summary>A reply given here answers the next use of its command, once.</summary>
        public Dictionary<string, string> Overrides = new Dictionary<string, string>();
        public string Firmware = "FV1.20";
        public string Settings = "Sensor1,60,1,30.0,10.0,80.0,20.0,0,0,0,0,1,0";
        public string Networks = "1,HomeNet,-60,S3\r\n2,Office,-75,S2\r\n3,Guest,-91,S0";
        // what #TT, #GP, #AG, #GM and #GT read; #TP, #SP, #AS, #SM and #ST set them
        public string ProbeSetup = "2,1";
        public string Probe = "3";
        public string AlarmSetup = "1,0,0,0,30,30";
        public string Audit = "1";
        public string Timing = "300,0";
        public List<string> Received = new List<string>();
        string network = "";

        /// <summary>
        /// The reply to one command line, e.g. "#SG" or "#SC=...".
        /// </summary>
        public string Answer(string line)
        {
            string cmd = line.Length >= 3 ? line.Substring(0, 3) : line;
            string args = line.Contains("=") ? line.Substring(line.IndexOf('=') + 1) : "";
            Received.Add(line);
            string over;
            if (Overrides.TryGetValue(cmd, out over))
            {
                Overrides.Remove(cmd);
                return over;
            }
            switch (cmd)
            {
                case "#VR": return "#VR:1," + Firmware + ",HV1.0," + Product;
                case "#MR": return "#MR:1:" + BitConverter.ToString(Mac).Replace('-', '.');
                case "#SR": return "#SR:1\r\n" + Networks;
                case "#TT": return "#TT:1:" + ProbeSetup;
                case "#GP": return "#GP:1:" + Probe;
                case "#SG": return "#SG:1:" + Settings;
                case "#AG": return "#AG:1:" + AlarmSetup;
                case "#GM": return "#GM:1:" + Audit;
                case "#GT": return "#GT:1:" + Timing;
                case "#TP":
                    // the probe type; the number of probes stays
                    ProbeSetup = args + ProbeSetup.Substring(ProbeSetup.IndexOf(','));
                    return "#TP:1";
                case "#SP":
                    Probe = args;
                    return "#SP:1";
                case "#AS":
                    // an empty field keeps its value
                    string[] alarms = AlarmSetup.Split(',');
                    AlarmSetup = string.Join(",", args.Split(',').Select((v, i) => v == "" && i < alarms.Length ? alarms[i] : v));
                    return "#AS:1";
                case "#SM":
                    Audit = args;
                    return "#SM:1";
                case "#ST":
                    Timing = args;
                    return "#ST:1";
                case "#SC":
                    Settings = args;
                    return "#SC:1";
                case "#PS":
                    network = args;
                    return "#PS:1";
                case "#AN":
                    // a static address, or one in the PC's subnet as DHCP would give
                    string[] ps = network.Split(',');
                    string ip = ps.Length > 4 && ps[4].Trim('0', '.') != "" ? ps[4] : ps.Length > 3 ? string.Join(".", ps[3].Split('.').Take(3).Select(o => Convert.ToInt32(o).ToString())) + ".250" : "";
                    return "#AN:1:" + ip;
                default:
                    // #AK #PK #S1 #S2 #S3 #TC #SK #TS #DA #CS
                    return cmd + ":1";
            }
        }

        /// <summary>
        /// Answers commands on the device end of a pty until the stream ends. After #TC:1 that
        /// follows a save it sends its first reading as a new logging run.
        /// </summary>
        public void RunSerial(string device)
        {
            using (FileStream fs = new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                byte[] buffer = new byte[1024];
                StringBuilder pending = new StringBuilder();
                int n;
                while ((n = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    string text = pending.ToString();
                    int end = Math.Max(text.LastIndexOf('\n'), text.LastIndexOf('\r'));
                    if (end < 0)
                    {
                        continue;
                    }
                    pending.Remove(0, end + 1);
                    foreach (string line in text.Substring(0, end).Split('\r', '\n').Where(l => l.Trim() != ""))
                    {
                        string reply = Answer(line.Trim());
                        byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Flush();
                        Console.WriteLine(line.Trim() + " -> " + reply.Replace("\r\n", " | "));
                        if (reply == "#TC:1" && Received.Any(r => r.StartsWith("#TS")))
                        {
                            Console.WriteLine("first reading: " + Describe(Send(Readings(0x4A, 0, 0, new[] { 21.5, 40.0 }), 2000)));
                        }
                    }
                }
            }
        }

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: SensorStandIn serial <device-link> <mac> <product> [CMD=reply ...]");
                Console.WriteLine("       SensorStandIn readings <mac> <product> <status> <start> <temp[/humidity]> ...");
                Console.WriteLine("       SensorStandIn battery <mac> <product> <status>");
                Console.WriteLine("       SensorStandIn alarm <mac> <product> <status> <temp[/humidity]>");
                Console.WriteLine("mac as 00.1E.C0.12.34.56, product as the #VR code (0102 = TH ...), status in hex");
                return 1;
            }
            if (args[0] == "serial")
            {
                Sensor serial = new Sensor(args[2], args[3]);
                foreach (string o in args.Skip(4))
                {
                    serial.Overrides[o.Substring(0, 3)] = o.Substring(o.IndexOf('=') + 1);
                }
                serial.RunSerial(args[1]);
                return 0;
            }
            Sensor sensor = new Sensor(args[1], args[2]);
            uint status = Convert.ToUInt32(args[3], 16);
            Func<string, double[]> reading = s => s.Split('/').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            byte[] packet;
            switch (args[0])
            {
                case "readings":
                    packet = sensor.Readings(status, Convert.ToUInt32(args[4]), 0, args.Skip(5).Select(reading).ToArray());
                    break;
                case "battery":
                    packet = sensor.Readings(status, 0, 0);
                    break;
                default:
                    double[] r = reading(args[4]);
                    packet = sensor.Alarm(status, r[0], r.Length > 1 ? r[1] : 0);
                    break;
            }
            Console.WriteLine(Describe(sensor.Send(packet, 3000)));
            return 0;
        }
    }
}
