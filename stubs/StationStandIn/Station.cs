// Stand-in for the station (the WSDA device): a small HTTP server on this machine that answers the
// requests DeviceCommunicator makes, computed from a CSV file of readings. It is not the device.
// Usage: StationStandIn.exe [--data FILE] [--port 80] [--user admin] [--password admin] [--base-station]
// Each line of the data file: sensor,channel,sampleRateType,sampleRate,timestamp_ns,value
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StationStandIn
{
    public class Station
    {
        // One sensor channel at one sample rate, records in ascending time order.
        class Series
        {
            public string Sensor, Channel, RateType, Rate;
            public List<long> Times = new List<long>();
            public List<float> Values = new List<float>();
        }

        private readonly List<Series> m_series = new List<Series>();
        private readonly HashSet<string> m_sessions = new HashSet<string>();
        private readonly string m_user, m_password;
        private readonly bool m_baseStationMode;
        private HttpListener m_listener;

        public Station(string dataFile, string user, string password, bool baseStationMode)
        {
            m_user = user;
            m_password = password;
            m_baseStationMode = baseStationMode;

            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] f = line.Split(',');
                if (f.Length < 6)
                    continue;
                Series s = m_series.FirstOrDefault(x => x.Sensor == f[0] && x.Channel == f[1] && x.RateType == f[2] && x.Rate == f[3]);
                if (s == null)
                {
                    s = new Series { Sensor = f[0], Channel = f[1], RateType = f[2], Rate = f[3] };
                    m_series.Add(s);
                }
                s.Times.Add(long.Parse(f[4], CultureInfo.InvariantCulture));
                s.Values.Add(float.Parse(f[5], CultureInfo.InvariantCulture));
            }
        }

        public void Start(int port)
        {
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    lock (m_series)
                    {
                        Answer(context.Request, context.Response);
                    }
                }
                catch (Exception e)
                {
                    // A request that the listener already refused, or one this stand-in can't read.
                    Console.Error.WriteLine(e.Message);
                    context.Response.Abort();
                    continue;
                }
                context.Response.Close();
            }
        }

        // A bin holds one second of records; its bin time is that second's start in microseconds.
        private static long BinTime(long timeNs)
        {
            return timeNs / 1000000000 * 1000000;
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = string.Join("/", path.Take(3));

            if (route == "login")
            {
                if (request.QueryString["username"] != m_user || request.QueryString["password"] != m_password)
                {
                    Send(response, "Error: Invalid username or password");
                    return;
                }
                string session = Guid.NewGuid().ToString("N");
                m_sessions.Add(session);
                response.AppendHeader("Set-Cookie", "session=" + session + "; Path=/");
                Send(response, "OK");
                return;
            }

            Cookie cookie = request.Cookies["session"];
            if (cookie == null || !m_sessions.Contains(cookie.Value))
            {
                response.StatusCode = 401;
                return;
            }

            if (route == "api/clear_data")
            {
                if (m_baseStationMode)
                    response.StatusCode = 503;
                else
                    m_series.Clear();
            }
            else if (route == "remote/device/sensors")
            {
                XElement sensors = new XElement("sensors",
                    m_series.GroupBy(s => s.Sensor).Select(sensor => new XElement("sensor",
                        new XElement("name", sensor.Key),
                        new XElement("channels", sensor.GroupBy(s => s.Channel).Select(channel => new XElement("channel",
                            new XElement("name", channel.Key),
                            new XElement("partitions", channel.Select(s => new XElement("partition",
                                new XElement("startTime", s.Times.First()),
                                new XElement("endTime", s.Times.Last()),
                                new XElement("sampleRateType", s.RateType),
                                new XElement("sampleRate", s.Rate))))))))));
                Send(response, sensors.ToString());
            }
            else if (route == "remote/device/nextFile" || route == "remote/device/sensor")
            {
                // .../SENSOR/CHANNEL/TYPE-RATE/BINTIME, after "databin" for a bin's records
                string[] args = path.Skip(route == "remote/device/sensor" ? 4 : 3).ToArray();
                Series s = m_series.FirstOrDefault(x => x.Sensor == args[0] && x.Channel == args[1] && x.RateType + "-" + x.Rate == args[2]);
                long binTime = long.Parse(args[3], CultureInfo.InvariantCulture);
                if (s == null)
                {
                    response.StatusCode = 404;
                }
                else if (route == "remote/device/nextFile")
                {
                    // At most 10 a reply, so the program asks again from the last one.
                    IEnumerable<long> after = s.Times.Select(BinTime).Distinct().Where(t => t > binTime).Take(10);
                    Send(response, string.Join("\n", after));
                }
                else
                {
                    MemoryStream records = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(records);
                    for (int i = 0; i < s.Times.Count; ++i)
                    {
                        if (BinTime(s.Times[i]) == binTime)
                        {
                            writer.Write(s.Times[i]);
                            writer.Write(s.Values[i]);
                        }
                    }
                    Send(response, records.ToArray());
                }
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void Send(HttpListenerResponse response, string text)
        {
            Send(response, Encoding.UTF8.GetBytes(text));
        }

        private static void Send(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public static void Main(string[] args)
        {
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.csv");
            int port = 80;
            string user = "admin", password = "admin";
            bool baseStationMode = false;

            for (int i = 0; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "--data": dataFile = args[++i]; break;
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--user": user = args[++i]; break;
                    case "--password": password = args[++i]; break;
                    case "--base-station": baseStationMode = true; break;
                    default: Console.Error.WriteLine("Unknown argument: " + args[i]); return;
                }
            }

            new Station(dataFile, user, password, baseStationMode).Start(port);
            Console.WriteLine("Station stand-in on http://127.0.0.1:" + port + "/ serving " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
