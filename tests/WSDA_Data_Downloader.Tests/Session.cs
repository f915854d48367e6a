using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StationStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WSDA_Data_Downloader.Tests
{
    /// <summary>
    /// The main form against the station stand-in on a free loopback port, driven as a user drives
    /// it. Message boxes are answered by a timer, and their captions kept in Boxes.
    /// </summary>
    sealed class Session : IDisposable
    {
        public const string User = "admin";
        public static readonly string SampleFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.csv");

        public readonly DataDownloaderForm Form = new DataDownloaderForm();
        /// <summary>
        /// A new folder name for each session, so downloads never meet an earlier test's files;
        /// Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wsda-test-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// Set this before clicking a handler that asks a question; the timer gives it to each box
        /// it finds.
        /// </summary>
        public DialogResult Answer = DialogResult.OK;
        public DeviceCommunicator Communicator;

        private readonly Station m_station;
        private readonly string m_address, m_password;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, and only while messages are pumped: inside
        /// a modal box's loop or in WaitFor's DoEvents.
        /// </summary>
        private readonly System.Windows.Forms.Timer m_boxAnswerer = new System.Windows.Forms.Timer { Interval = 50 };

        public Session(bool baseStationMode = false, string password = "admin")
        {
            // Port 0 lets the OS pick a free loopback port. The probe is stopped so the station
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_password = password;
            m_station = new Station(SampleFile, User, password, baseStationMode);
            m_station.Start(port);
            m_address = "127.0.0.1:" + port;

            Form.Show();
            m_boxAnswerer.Tick += delegate
            {
                // Every open form other than the main one is taken to be a box. ToList takes a
                // copy first, because setting DialogResult closes a modal form while the loop
                // runs.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                {
                    Boxes.Add(box.Text);
                    box.DialogResult = Answer;
                }
            };
            m_boxAnswerer.Start();
        }

        public T Control<T>(string name) where T : Control
        {
            // Form.Controls finds only direct children of the form, by name.
            return (T)Form.Controls[name];
        }

        public string Status
        {
            get { return Control<Label>("status").Text; }
        }

        public CheckedListBox Channels
        {
            get { return Control<CheckedListBox>("channelListBox"); }
        }

        public object Private(string field)
        {
            // GetField gives null for an unknown name, so a misspelled field ends in a
            // NullReferenceException here.
            return typeof(DataDownloaderForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Click(string handler, EventArgs e = null)
        {
            // Invoke wraps any exception the handler throws in a TargetInvocationException.
            typeof(DataDownloaderForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form, new object[] { Form, e ?? EventArgs.Empty });
        }

        public void WaitFor(Func<bool> done)
        {
            // DoEvents lets the box timer and the form's UI updates run while the test thread
            // waits; after 30 seconds the error reports the last status.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("Status stayed at: " + Status);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>As connectButton_Click does, with the stand-in's port in the address.</summary>
        public void Connect()
        {
            Form.enableCredentialWindows(false);
            Communicator = new DeviceCommunicator(m_address, User, m_password, Form);
            // Later handlers such as download, refresh and clear use this field, so they talk to
            // this communicator.
            typeof(DataDownloaderForm).GetField("m_deviceAccess", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Form, Communicator);
            Form.setStatusText("Connecting...");
            Communicator.Authenticate();
            WaitFor(() => Status == "Connected. Waiting for user input...");
        }

        /// <summary>As downloadButton_Click does once its folder dialog has given Folder.</summary>
        public void StartDownload(params int[] channels)
        {
            // Checks are only added, never removed, so items checked by an earlier call stay
            // checked.
            foreach (int i in channels)
                Channels.SetItemChecked(i, true);
            Communicator.ResetEverythingForNextDownload();
            Communicator.downloadingData = true;
            Form.enableSensorDownloadControls(false);
            Communicator.DownloadData(Folder, Channels.CheckedIndices.Cast<int>().ToList());
        }

        public void Download(params int[] channels)
        {
            StartDownload(channels);
            WaitFor(() => Status == "Download Complete");
        }

        public void StopStation()
        {
            m_station.Stop();
        }

        /// <summary>
        /// What a channel's CSV must hold: its header, then every record of the sample, in time
        /// order.
        /// </summary>
        public static string ExpectedFile(string sensor, string channel)
        {
            // Takes the sample rows for the channel and adds one partition per distinct type-rate
            // pair, so the header lists every rate, such as 31113's ch1 at 10 Hz and 2 Hz.
            List<string[]> records = File.ReadAllLines(SampleFile).Select(l => l.Split(','))
                .Where(f => f[0] == sensor && f[1] == channel).ToList();
            Channel chan = new Channel(channel) { parentSensor = new Sensor(sensor) };
            foreach (string[] rate in records.GroupBy(f => f[2] + "-" + f[3]).Select(g => g.First()))
                chan.AddPartition(new Partition(chan) { sampleRateType = rate[2], sampleRate = int.Parse(rate[3]) });

            DataCollector collector = new DataCollector(null, null);
            // OrderBy merges the rows of all rates into one time-ordered list. It is stable, so
            // rows with equal timestamps keep their file order.
            return chan.BuildFileHeader() + string.Concat(records.OrderBy(f => long.Parse(f[4])).Select(f =>
                collector.BuildTimestampString(long.Parse(f[4])) + "," +
                float.Parse(f[5], CultureInfo.InvariantCulture) + Environment.NewLine));
        }

        public void Dispose()
        {
            // The timer stops first so it no longer answers boxes. The station stops only after
            // the form is gone, and the folder goes last.
            m_boxAnswerer.Stop();
            Form.Dispose();
            m_station.Stop();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
