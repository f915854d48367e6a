/*
 * Holds the main window's logic plus the small Sensor container that DataCollector fills. The user
 * enters an IP address and credentials, and a valid address creates a DeviceCommunicator bound to
 * this form and starts authentication. After that, the Download button either starts a download
 * into a chosen folder or, while DeviceCommunicator.downloadingData is set, cancels it. Clear WSDA
 * Data asks the device to clear and reloads the list through CompletedClearWSDA on success. Public
 * methods let the objects holding the form, such as the communicator and DataCollector, update its
 * controls, list and status text.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace WSDA_Data_Downloader
{
    /// <summary>
    /// Named group of channels built by DataCollector.ParseSensorsXML. The channels property hands
    /// out the live list rather than a copy.
    /// </summary>
    internal class Sensor
    {
        private string m_name;
        private List<Channel> m_channels;

        public Sensor(string name)
        {
            m_name = name;
            m_channels = new List<Channel>();
        }

        public void AddChannel(Channel ch)
        {
            m_channels.Add(ch);
        }

        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public List<Channel> channels
        {
            get { return m_channels; }
        }
    }

    public partial class DataDownloaderForm : Form
    {
        /// <summary>
        /// Null until Connect is clicked with a valid address, and replaced on each such click.
        /// Handlers below use it without a check, relying on their controls starting hidden in the
        /// designer.
        /// </summary>
        DeviceCommunicator m_deviceAccess;

        public DataDownloaderForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clamps into the bar's default 0 to 100 range, since out-of-range values make
        /// ProgressBar.Value throw; 130 becomes 100.
        /// </summary>
        public void updateProgressBar(int value)
        {
            if (value > 100)
            {
                value = 100;
            }
            else if (value < 0)
            {
                value = 0;
            }

            downloadProgressBar.Value = value;
        }

        /// <summary>
        /// A failed clear has no list to reload, so the controls disabled by
        /// refreshingListControls(true) are re-enabled here.
        /// </summary>
        public void CompletedClearWSDA(bool success)
        {
            if (success)
            {
                RefreshChannelList();
            }
            else
            {
                refreshingListControls(false);
            }
        }

        /// <summary>
        /// Clearing first makes Items.Add indices restart at 0, matching the listIndex values the
        /// next parse assigns.
        /// </summary>
        public void RefreshChannelList()
        {
            channelListBox.Items.Clear();
            m_deviceAccess.GetSensorsXML();
        }

        /// <summary>
        /// The same button doubles as Cancel, and the progress bar is shown only while controls are
        /// disabled for a download.
        /// </summary>
        public void enableSensorDownloadControls(bool enable)
        {
            if (enable)
                downloadButton.Text = "Download";
            else
                downloadButton.Text = "Cancel";

            channelListBox.Enabled = enable;
            clearWsdaButton.Enabled = enable;
            downloadProgressBar.Visible = !enable;
            updateProgressBar(0);
        }

        public void enableCredentialWindows(bool enable)
        {
            ipAddressTextBox.Enabled = enable;
            usernameTextBox.Enabled = enable;
            passwordTextBox.Enabled = enable;
            connectButton.Enabled = enable;
        }

        public void showLoggedInControls(bool show)
        {
            channelsLabel.Visible = show;
            channelListBox.Visible = show;
            downloadButton.Visible = show;
            clearWsdaButton.Visible = show;
            refreshListLink.Visible = show;
        }

        /// <summary>
        /// While refreshing, the link is hidden and the buttons are disabled; calling with false
        /// reverses all three.
        /// </summary>
        public void refreshingListControls(bool refreshing)
        {
            refreshListLink.Visible = !refreshing;
            downloadButton.Enabled = !refreshing;
            clearWsdaButton.Enabled = !refreshing;
        }

        /// <summary>
        /// The returned index becomes Channel.listIndex and must line up with CheckedIndices when a
        /// download starts.
        /// </summary>
        public int addToChannelsList(String channelString)
        {
            return channelListBox.Items.Add(channelString);
        }

        public void setStatusText(string statusText)
        {
            status.Text = statusText;
        }

        public void resetStatusText()
        {
            status.Text = "Waiting for user input...";
        }

        public void clearErrorProvider()
        {
            mainErrorProvider.Clear();
        }

        /// <summary>
        /// Null or empty is rejected before parsing; otherwise anything IPAddress.TryParse accepts
        /// passes, IPv6 forms included.
        /// </summary>
        public bool validateIP(string ipAddress)
        {
            IPAddress address;
            bool returnValue = false;

            if (String.IsNullOrEmpty(ipAddress))
            {
                returnValue = false;
            }
            else
            {
                returnValue = IPAddress.TryParse(ipAddress, out address);
            }

            return returnValue;
        }

        /// <summary>
        /// An invalid address only flags the text box. A valid one locks the credential inputs
        /// before authentication, which reports back through the communicator.
        /// </summary>
        private void connectButton_Click(object sender, EventArgs e)
        {
            clearErrorProvider();
            string ip = ipAddressTextBox.Text;
            string username = usernameTextBox.Text;
            string password = passwordTextBox.Text;

            if (!validateIP(ip))
            {
                mainErrorProvider.SetError(ipAddressTextBox, "Invalid IP Address");
            }
            else
            {
                enableCredentialWindows(false);
                m_deviceAccess = new DeviceCommunicator(ip, username, password, this);
                setStatusText("Connecting...");
                m_deviceAccess.Authenticate();
            }
        }

        /// <summary>
        /// Works as Cancel while a download runs and as Download otherwise.
        /// </summary>
        private void downloadButton_Click(object sender, EventArgs e)
        {
            // If we are downloading, cancel the download
            if (m_deviceAccess.downloadingData)
            {
                m_deviceAccess.CancelThreads();
                m_deviceAccess.downloadingData = false;
                return;
            }

            // The reset happens before the selection checks, so it runs even if no channel is
            // checked or the folder dialog is closed.
            m_deviceAccess.ResetEverythingForNextDownload();

            CheckedListBox.CheckedIndexCollection tempInd = channelListBox.CheckedIndices;

            if (tempInd.Count == 0)
            {
                MessageBox.Show("Please select at least 1 channel to download data.", "Input Required",
                    MessageBoxButtons.OK);
                return;
            }

            List<int> selectedChannelIndices = new List<int>();

            int i;
            for (i = 0; i < tempInd.Count; i++)
            {
                selectedChannelIndices.Add(tempInd[i]);
            }

            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Select a folder to download data to";
            folderDialog.RootFolder = Environment.SpecialFolder.Desktop;
            string folderPath;

            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                folderPath = folderDialog.SelectedPath;
            }
            else
            {
                return;
            }

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // The flag is set before DownloadData so that the next click of this button takes the
            // cancel path.
            m_deviceAccess.downloadingData = true;
            enableSensorDownloadControls(false);
            m_deviceAccess.DownloadData(folderPath, selectedChannelIndices);
        }

        private void clearWsdaButton_Click(object sender, EventArgs e)
        {
            // Clearing is destructive, so it needs an explicit Yes.
            DialogResult dialogResult = MessageBox.Show("Are you sure you want to clear all data from your WSDA?", 
                "Clear WSDA Data?", MessageBoxButtons.YesNo);
            
            if (dialogResult == DialogResult.Yes)
            {
                refreshingListControls(true);
                m_deviceAccess.ClearWSDA();
            }
        }

        private void refreshListLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            refreshingListControls(true);
            setStatusText("Refreshing list of channels...");
            RefreshChannelList();
        }
    }
}
