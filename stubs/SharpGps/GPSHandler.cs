// Stand-in for a GPS device library (the receiver is a device), written from this project's calls: GPSHandler reads NMEA from the serial port or file named by RENLEVAN_GPS and raises NewGPSFix.
using System;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Threading;
using SharpGis.SharpGps.NMEA;

namespace SharpGis.SharpGps
{
    /// <summary>
    /// The kind of sentence an event is about: a GGA fix, or any other well-formed sentence.
    /// </summary>
    public enum GPSEventType
    {
        GPGGA,
        Unknown
    }

    /// <summary>
    /// Reads a GPS receiver's NMEA sentences on a background thread and raises NewGPSFix for each sentence with a right
    /// checksum, on that thread (a handler that touches controls has to Invoke onto the UI thread).
    /// The source is the RENLEVAN_GPS app setting, else the RENLEVAN_GPS environment variable: a serial port with an
    /// optional speed ("COM1:4800", "/dev/ttyUSB0:9600", "/dev/ttyUSB0"; 4800 baud when not given; COMn is /dev/ttyS(n-1)
    /// off Windows), or a text file of sentences, replayed one GGA a second, as a receiver sends them.
    /// </summary>
    public class GPSHandler : IDisposable
    {
        /// <summary>
        /// Name of the app setting and environment variable that holds the source.
        /// </summary>
        public const string SourceSetting = "RENLEVAN_GPS";

        private const int DefaultBaudRate = 4800;

        private readonly object sync = new object();
        private Thread reader;
        private SerialPort port;
        private TextReader file;
        private volatile bool stopping;
        private volatile GPGGA lastFix;

        public delegate void NewGPSFixHandler(GPSHandler sender, GPSEventArgs e);

        /// <summary>
        /// Raised on the reading thread for each well-formed sentence, after GPGGA has been updated by a GGA one.
        /// </summary>
        public event NewGPSFixHandler NewGPSFix;

        /// <summary>
        /// The last GGA sentence received; null before the first.
        /// </summary>
        public GPGGA GPGGA
        {
            get { return lastFix; }
        }

        /// <summary>
        /// Whether the last GGA sentence reported a fix.
        /// </summary>
        public bool HasGPSFix
        {
            get
            {
                GPGGA fix = lastFix;
                return fix != null && fix.FixQuality > 0 && fix.Position != null;
            }
        }

        /// <summary>
        /// The source named by the setting, or null.
        /// </summary>
        public static string ConfiguredSource
        {
            get
            {
                string source = ConfigurationManager.AppSettings[SourceSetting];
                if (string.IsNullOrEmpty(source))
                {
                    source = Environment.GetEnvironmentVariable(SourceSetting);
                }
                return string.IsNullOrEmpty(source) ? null : source.Trim();
            }
        }

        /// <summary>
        /// Starts reading the source named by the setting.
        /// </summary>
        public void Start()
        {
            string source = ConfiguredSource;
            if (source == null)
            {
                throw new InvalidOperationException("No GPS source: set " + SourceSetting + " to a serial port (e.g. COM1:4800, /dev/ttyUSB0) or a file of NMEA sentences.");
            }
            Start(source);
        }

        /// <summary>
        /// Starts reading a serial port ("COM1:4800", "/dev/ttyUSB0") or a file of NMEA sentences; throws when it
        /// cannot be opened.
        /// </summary>
        public void Start(string source)
        {
            Stop();
            string name = source;
            int baudRate = DefaultBaudRate;
            int colon = source.LastIndexOf(':');
            int speed;
            if (colon > 0 && int.TryParse(source.Substring(colon + 1), out speed) && speed > 0)
            {
                name = source.Substring(0, colon);
                baudRate = speed;
            }
            bool isPort = name.StartsWith("/dev/", StringComparison.Ordinal)
                || (name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && !File.Exists(name));
            lock (sync)
            {
                stopping = false;
                if (isPort)
                {
                    SerialPort opened = new SerialPort(PortName(name), baudRate, Parity.None, 8, StopBits.One);
                    opened.NewLine = "\n";
                    opened.ReadTimeout = 500;
                    opened.Open();
                    port = opened;
                }
                else
                {
                    file = new StreamReader(new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                }
                reader = new Thread(Read);
                reader.IsBackground = true;
                reader.Name = "GPS";
                reader.Start();
            }
        }

        /// <summary>
        /// Stops reading and closes the source.
        /// </summary>
        public void Stop()
        {
            Thread t;
            lock (sync)
            {
                stopping = true;
                t = reader;
                reader = null;
                if (port != null)
                {
                    port.Close();
                    port = null;
                }
                if (file != null)
                {
                    file.Dispose();
                    file = null;
                }
            }
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join(2000);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static string PortName(string name)
        {
            int number;
            if (Environment.OSVersion.Platform == PlatformID.Unix && name.StartsWith("COM", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(name.Substring(3), out number) && number > 0)
            {
                return "/dev/ttyS" + (number - 1);
            }
            return name;
        }

        private void Read()
        {
            SerialPort serial;
            TextReader text;
            lock (sync)
            {
                serial = port;
                text = file;
            }
            try
            {
                while (!stopping)
                {
                    string line;
                    if (serial != null)
                    {
                        try
                        {
                            line = serial.ReadLine();
                        }
                        catch (TimeoutException)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        line = text.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                    }
                    if (Handle(line.Trim()) && text != null)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (IOException)
            {
                // the device went away or the source was closed by Stop
            }
            catch (InvalidOperationException)
            {
                // the port or the file was closed by Stop
            }
        }

        /// <summary>
        /// Raises NewGPSFix for a sentence with a right checksum; true when it was a GGA one.
        /// </summary>
        private bool Handle(string sentence)
        {
            string[] fields = Nmea.Fields(sentence);
            if (fields == null)
            {
                return false;
            }
            GPSEventType type = GPSEventType.Unknown;
            if (fields[0].EndsWith("GGA", StringComparison.Ordinal))
            {
                GPGGA fix = GPGGA.Parse(sentence);
                if (fix == null)
                {
                    return false;
                }
                lastFix = fix;
                type = GPSEventType.GPGGA;
            }
            NewGPSFixHandler handler = NewGPSFix;
            if (handler != null && !stopping)
            {
                handler(this, new GPSEventArgs(type, sentence));
            }
            return type == GPSEventType.GPGGA;
        }

        /// <summary>
        /// What NewGPSFix is about: the kind of sentence and its text.
        /// </summary>
        public class GPSEventArgs : EventArgs
        {
            public GPSEventArgs(GPSEventType typeOfEvent, string sentence)
            {
                TypeOfEvent = typeOfEvent;
                Sentence = sentence;
            }

            public GPSEventType TypeOfEvent { get; private set; }

            /// <summary>
            /// The sentence as received, without its line end.
            /// </summary>
            public string Sentence { get; private set; }
        }
    }
}
