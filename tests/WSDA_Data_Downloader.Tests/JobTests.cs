using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WSDA_Data_Downloader.Tests
{
    /// <summary>
    /// One test a job. In the sample, list item 0 is sensor 31113's ch1 (10 Hz, and 2 Hz from
    /// 2.25 s on, overlapping), item 1 its temp channel, item 2 sensor 40212's ch1.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Checks the state before any action: an icon is set, the address box is editable and the
        /// status shows the idle text.
        /// </summary>
        [Fact]
        public void StartShowsTheFormWithItsIcon()
        {
            using (Session session = new Session())
            {
                Assert.NotNull(session.Form.Icon);
                Assert.True(session.Control<TextBox>("ipAddressTextBox").Enabled);
                Assert.Equal("Waiting for user input...", session.Status);
            }
        }

        [Fact]
        public void ConnectListsEveryChannelOfTheStation()
        {
            using (Session session = new Session(password: "p&ss #1+"))
            {
                // An empty address must be refused at the text box through the error provider, and
                // no communicator is stored.
                session.Control<TextBox>("ipAddressTextBox").Text = "";
                session.Click("connectButton_Click");
                ErrorProvider errors = (ErrorProvider)session.Private("mainErrorProvider");
                Assert.Equal("Invalid IP Address", errors.GetError(session.Control<TextBox>("ipAddressTextBox")));
                Assert.Null(session.Private("m_deviceAccess"));

                session.Connect();

                // Distinct keeps the first occurrence of each pair, so both rates of 31113's ch1
                // become one item, in sample-file order.
                string[] expected = File.ReadAllLines(Session.SampleFile).Select(l => l.Split(','))
                    .Select(f => "Sensor " + f[0] + " - " + f[1]).Distinct().ToArray();
                Assert.Equal(expected, session.Channels.Items.Cast<string>().ToArray());
                Assert.True(session.Channels.Visible);
            }
        }

        [Fact]
        public void DownloadWritesEachCheckedChannelsRecords()
        {
            using (Session session = new Session())
            {
                session.Connect();
                // Nothing is checked yet, so the only box the timer sees is the one asking for
                // input.
                session.Click("downloadButton_Click");
                Assert.Equal(new[] { "Input Required" }, session.Boxes);

                session.Download(0, 1);
                Assert.Equal(Session.ExpectedFile("31113", "ch1"), File.ReadAllText(Path.Combine(session.Folder, "Sensor 31113", "ch1.csv")));
                Assert.Equal(Session.ExpectedFile("31113", "temp"), File.ReadAllText(Path.Combine(session.Folder, "Sensor 31113", "temp.csv")));

                // The items checked by the last call stay checked, so this downloads them again.
                // Since ch1.csv already exists, the test expects the new copy in ch1-2.csv.
                session.Download();
                Assert.Equal(Session.ExpectedFile("31113", "ch1"), File.ReadAllText(Path.Combine(session.Folder, "Sensor 31113", "ch1-2.csv")));

                // With the listener closed, every request fails. The test waits for the button to
                // return to "Download" and then expects the failure status.
                session.StopStation();
                session.StartDownload();
                session.WaitFor(() => session.Control<Button>("downloadButton").Text == "Download");
                Assert.Equal("Download Failed", session.Status);
            }
        }

        [Fact]
        public void CancelStopsTheDownload()
        {
            using (Session session = new Session())
            {
                session.Connect();
                session.StartDownload(0);
                Assert.Equal("Cancel", session.Control<Button>("downloadButton").Text);
                session.Click("downloadButton_Click");
                // "Download C" matches both "Download Complete" and "Download Cancelled", so the
                // wait ends either way and the next assert tells them apart.
                session.WaitFor(() => session.Status.StartsWith("Download C"));
                Assert.Equal("Download Cancelled", session.Status);
                Assert.Equal("Download", session.Control<Button>("downloadButton").Text);
            }
        }

        [Fact]
        public void RefreshReloadsTheListWithoutDoubling()
        {
            using (Session session = new Session())
            {
                session.Connect();
                // The handler takes LinkLabelLinkClickedEventArgs, so the default EventArgs.Empty
                // that Click would pass cannot be used.
                session.Click("refreshListLink_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
                Assert.Equal("Refreshing list of channels...", session.Status);
                session.WaitFor(() => session.Status == "Connected. Waiting for user input...");
                // After the refresh the list still has the sample's three items rather than six.
                Assert.Equal(3, session.Channels.Items.Count);

                session.Download(1);
                // Only item 1 is checked, so temp.csv must be the only file written for the
                // sensor.
                Assert.Equal(new[] { "temp.csv" }, Directory.GetFiles(Path.Combine(session.Folder, "Sensor 31113")).Select(Path.GetFileName));
                Assert.Equal(Session.ExpectedFile("31113", "temp"), File.ReadAllText(Path.Combine(session.Folder, "Sensor 31113", "temp.csv")));
            }
        }

        [Fact]
        public void ClearEmptiesTheStationAndReloadsTheList()
        {
            using (Session session = new Session())
            {
                session.Connect();
                // The timer answers the confirmation box with Yes.
                session.Answer = DialogResult.Yes;
                session.Click("clearWsdaButton_Click");
                session.WaitFor(() => session.Channels.Items.Count == 0 && session.Status == "Connected. Waiting for user input...");
                Assert.Equal(new[] { "Clear WSDA Data?" }, session.Boxes);
            }
        }

        [Fact]
        public void ClearRefusedInBaseStationModeKeepsTheList()
        {
            using (Session session = new Session(baseStationMode: true))
            {
                session.Connect();
                session.Answer = DialogResult.Yes;
                session.Click("clearWsdaButton_Click");
                // The refusal adds a second box, and the clear button is enabled again once the
                // attempt is over.
                session.WaitFor(() => session.Boxes.Count == 2 && session.Control<Button>("clearWsdaButton").Enabled);
                Assert.Equal(new[] { "Clear WSDA Data?", "Failed to Clear Data" }, session.Boxes);
                Assert.Equal(3, session.Channels.Items.Count);

                // The refused clear leaves the data in place, so sensor 40212's channel still
                // downloads in full.
                session.Download(2);
                Assert.Equal(Session.ExpectedFile("40212", "ch1"), File.ReadAllText(Path.Combine(session.Folder, "Sensor 40212", "ch1.csv")));
            }
        }
    }
}
