/*
 * Runs all HTTP traffic with the device at m_ipAddress. Each long operation runs on its own
 * BackgroundWorker, and its completed handler updates the parent form. Authenticate posts the
 * login and, on success, chains straight into GetSensorsXML; that completed handler passes the
 * fetched XML to the DataCollector. Cookies from every response are merged into m_cookies and sent
 * again with each later request. DownloadData drives each selected channel through the collector's
 * steps until the collector reports it complete. NextBinTime and GetBinData are public
 * per-partition request helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.ComponentModel;

namespace WSDA_Data_Downloader
{
    class DeviceCommunicator
    {
        #region Initialization & Clean-Up
        /// <summary>
        /// Only stores state and builds the DataCollector, which receives both the form and this
        /// communicator; no request is made until Authenticate is called.
        /// </summary>
        public DeviceCommunicator(string ip, string user, string pass, DataDownloaderForm parentForm)
        {
            m_ipAddress = ip;
            m_username = user;
            m_password = pass;

            m_parentForm = parentForm;

            m_cookies = new CookieCollection();

            m_dataCollector = new DataCollector(parentForm, this);

            m_downloadingData = false;

        }

        public void ResetEverythingForNextDownload()
        {
            m_dataCollector.ResetChannelsForDownload();
        }
        #endregion

        /// <summary>
        /// Cleared in DownloadData_Completed whatever the outcome; this class never sets it to true
        /// itself.
        /// </summary>
        public bool downloadingData
        {
            get { return m_downloadingData; }
            set { m_downloadingData = value; }
        }

        /// <summary>
        /// Only requests cancellation. Workers check CancellationPending between steps, so a
        /// request already in progress finishes first. Does nothing when no worker is tracked.
        /// </summary>
        public void CancelThreads()
        {
            if (m_currentBGWorker != null)
            {
                m_currentBGWorker.CancelAsync();
            }
        }

        #region Authentication
        /// <summary>
        /// The outcome arrives in Authenticate_Completed, not as a return value.
        /// </summary>
        public void Authenticate()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            worker.DoWork += new DoWorkEventHandler(Authenticate_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Authenticate_Completed);

            m_currentBGWorker = worker;

            worker.RunWorkerAsync();
        }

        private void Authenticate_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                // EscapeDataString keeps characters such as '&' or '=' in the credentials from
                // splitting the query string; "a&b" is sent as "a%26b".
                string apiURL = "http://" + m_ipAddress + "/login?username=" + Uri.EscapeDataString(m_username) + "&password=" + Uri.EscapeDataString(m_password);

                HttpWebRequest request = WebRequest.Create(apiURL) as HttpWebRequest;
                request.Method = "POST";
                request.ContentLength = 0;
                request.Accept = "text/html";

                // create cookie container for later data downloading
                request.CookieContainer = new CookieContainer();

                // Checked once before the blocking request and once after the body is read;
                // cancellation cannot interrupt GetResponse itself.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                Stream responseStream = response.GetResponseStream();

                StreamReader reader = new StreamReader(responseStream);

                string result = reader.ReadToEnd();
                response.Close();

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // A failed login is detected from the body text, not from the HTTP status.
                if (result.Contains("Error: Invalid"))
                {
                    System.Windows.Forms.MessageBox.Show("Error: Invalid Username or Password.",
                                                          "Connection Error",
                                                          System.Windows.Forms.MessageBoxButtons.OK);
                    e.Result = -1;
                    return;
                }
                else
                {
                    // response.Cookies is filled only because the request carried a
                    // CookieContainer; these cookies are what every later request sends again.
                    m_cookies.Add(response.Cookies);
                    e.Result = 0;
                }
            }
            catch (Exception ex)
            {
                // GetResponse throws WebException for error statuses as well as network failures,
                // so all of them end here with -1.
                System.Windows.Forms.MessageBox.Show("Error: \n" + ex.Message,
                                                      "Error",
                                                      System.Windows.Forms.MessageBoxButtons.OK);
                e.Result = -1;
                return;
            }
        }

        /// <summary>
        /// Disposes and forgets the worker first. On cancel it only re-enables the download
        /// controls; on 0 it starts the sensor fetch; otherwise it returns the user to the
        /// credential fields.
        /// </summary>
        private void Authenticate_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            m_currentBGWorker.Dispose();
            m_currentBGWorker = null;

            if (e.Cancelled)
            {
                m_parentForm.enableSensorDownloadControls(true);
                return;
            }

            int success = (int)e.Result;

            if (success == 0)
            {
                m_parentForm.setStatusText("Connected. Getting Sensor information...");
                GetSensorsXML();
            }
            else
            {
                m_parentForm.resetStatusText();
                m_parentForm.enableCredentialWindows(true);
            }
        }
        #endregion

        #region ClearWSDA
        /// <summary>
        /// Overwrites m_currentBGWorker, so CancelThreads would target this worker, but
        /// ClearWSDA_DoWork never checks for cancellation.
        /// </summary>
        public void ClearWSDA()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            worker.DoWork += new DoWorkEventHandler(ClearWSDA_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ClearWSDA_Completed);
            
            m_currentBGWorker = worker;

            worker.RunWorkerAsync();
        }

        private void ClearWSDA_DoWork(object sender, DoWorkEventArgs e)
        {
            // 0        success, data cleared
            // -1       WSDA is in Ethernet Base Station Mode. Cannot Clear Data
            // -2       Some other error

            try
            {
                // Unlike login, no worker or cancellation check is involved; the request goes out
                // as soon as DoWork runs.
                string apiURL = "http://" + m_ipAddress + "/api/clear_data";

                HttpWebRequest request = WebRequest.Create(apiURL) as HttpWebRequest;

                // Must set ContentLength to 0 so HTTP request is sent with an "Content-Length: 0" header
                request.ContentLength = 0;
                request.Method = "POST";

                // create cookie container for later data downloading
                request.CookieContainer = new CookieContainer();
                // Sends the session cookies collected since login.
                request.CookieContainer.Add(m_cookies);

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                m_cookies.Add(response.Cookies);

                // A 503 normally arrives as a WebException from GetResponse, so the catch below
                // applies the same mapping to ex.Response.
                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    e.Result = -1; // WSDA is in Ethernet Base Station Mode
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    e.Result = 0;
                }
                else
                {
                    e.Result = -2;
                }
                response.Close();
            }
            catch (WebException ex)
            {
                // ex.Response is null when no HTTP response came back at all, for example when the
                // connection fails; that case maps to -2.
                HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    e.Result = -1;
                }
                else
                {
                    e.Result = -2;
                }
                errorResponse?.Close();
            }
            catch (Exception ex)
            {
                // Only non-web exceptions show their own message here; web failures rely on the
                // generic message in ClearWSDA_Completed.
                System.Windows.Forms.MessageBox.Show("Error clearing WSDA data: \n" + ex.Message,
                                                      "Error",
                                                      System.Windows.Forms.MessageBoxButtons.OK);
                e.Result = -2;
            }
        }

        /// <summary>
        /// ClearWSDA_DoWork never sets e.Cancel and sets e.Result on every path, so the result is
        /// read without a Cancelled check. Every branch reports to the form through
        /// CompletedClearWSDA.
        /// </summary>
        private void ClearWSDA_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((int)e.Result == -1)
            {
                System.Windows.Forms.MessageBox.Show("Failed to Clear WSDA Data!\n\n" + 
                                                     "The WSDA is currently in Ethernet Base Station Mode.\n" +
                                                     "Please change the WSDA to Data Collection Mode and try again.",
                                                      "Failed to Clear Data",
                                                       System.Windows.Forms.MessageBoxButtons.OK);
                m_parentForm.CompletedClearWSDA(false);
            }
            else if ((int)e.Result == -2)
            {
                System.Windows.Forms.MessageBox.Show("Error Clearing WSDA Data",
                                                     "Error",
                                                      System.Windows.Forms.MessageBoxButtons.OK);
                m_parentForm.CompletedClearWSDA(false);
            }
            else
            {
                m_parentForm.setStatusText("Data Cleared Successfully");
                m_parentForm.CompletedClearWSDA(true);
            }
        }
        #endregion

        #region Getting Sensors.xml
        /// <summary>
        /// The collector's sensors are reset on the calling thread before the worker starts, so the
        /// old list is gone even if the fetch later fails.
        /// </summary>
        public void GetSensorsXML()
        {
            m_dataCollector.ResetSensorsForRefresh();

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            worker.DoWork += new DoWorkEventHandler(GetSensorsXML_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetSensorsXML_Completed);

            m_currentBGWorker = worker;

            worker.RunWorkerAsync();
        }

        private void GetSensorsXML_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                string apiURL = "http://" + m_ipAddress + "/remote/device/sensors/";


                HttpWebRequest request = WebRequest.Create(apiURL) as HttpWebRequest;
                request.Method = "GET";
                request.Accept = "xml";

                // create cookie container for later data downloading
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(m_cookies);

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                m_cookies.Add(response.Cookies);

                Stream responseStream = response.GetResponseStream();

                StreamReader reader = new StreamReader(responseStream);

                // The XML is kept in a field rather than in e.Result; GetSensorsXML_Completed
                // reads it after the worker ends.
                m_sensorsXmlString = reader.ReadToEnd();
                response.Close();

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                e.Result = 0;
                return;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error getting sensor information: \n" + ex.Message,
                                                      "Error",
                                                      System.Windows.Forms.MessageBoxButtons.OK);
                e.Result = -1;
                return;
            }
        }

        /// <summary>
        /// On success the XML is parsed here on the UI thread. Only a parse result of 0 shows the
        /// logged-in controls.
        /// </summary>
        private void GetSensorsXML_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            m_currentBGWorker.Dispose();
            m_currentBGWorker = null;

            if (e.Cancelled)
            {
                m_parentForm.enableSensorDownloadControls(true);
                return;
            }

            int success = (int)e.Result;

            if (success == 0)
            {
                int parseResult = m_dataCollector.ParseSensorsXML(m_sensorsXmlString);

                if (parseResult == 0)
                {
                    m_parentForm.setStatusText("Connected. Waiting for user input...");
                    m_parentForm.enableCredentialWindows(false);
                    m_parentForm.showLoggedInControls(true);
                }
                else
                {
                    m_parentForm.resetStatusText();
                    m_parentForm.enableCredentialWindows(true);
                }
                
            }
            else
            {
                m_parentForm.resetStatusText();
                m_parentForm.enableCredentialWindows(true);
            }

            // Reached on success and failure, but not on cancel, which returns early above.
            m_parentForm.refreshingListControls(false);
        }
        #endregion

        #region Downloading Data
        /// <summary>
        /// dirPath and the channel selection must reach the collector before the worker starts,
        /// because DownloadData_DoWork reads channelsToDownload straight away. ProgressChanged
        /// forwards percentages to the form's progress bar.
        /// </summary>
        public void DownloadData(String dirPath, List<int> channelIndices)
        {
            m_dataCollector.dirPath = dirPath;
            m_dataCollector.setChannelsToDownload(channelIndices);

            m_parentForm.setStatusText("Downloading Data...");

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            worker.DoWork += new DoWorkEventHandler(DownloadData_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadData_Completed);
            worker.ProgressChanged += new ProgressChangedEventHandler(downloadDataBW_ProgressChanged);

            m_currentBGWorker = worker;
            // The collector gets the same worker as bgWorker.
            m_dataCollector.bgWorker = worker;

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Each channel repeats the cycle FindNextBinTimes, GetDataBinFiles, FindMinTimesInData,
        /// WriteAllData, CheckChannelComplete until the collector reports the channel complete.
        /// Cancellation is checked between every step. On cancel only the current channel's writer
        /// is closed, because earlier channels were closed when they finished. Exceptions are not
        /// caught here and reach DownloadData_Completed as e.Error.
        /// </summary>
        private void DownloadData_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            List<Channel> channelsToDownload = m_dataCollector.channelsToDownload;

            bool channelComplete = false;

            foreach (Channel currentChannel in channelsToDownload)
            {
                // Reset for each channel so the previous channel's completion does not skip this
                // one.
                channelComplete = false;

                while (!channelComplete)
                {
                    if (worker.CancellationPending)
                    {
                        currentChannel.textWriter?.Close();
                        e.Cancel = true;
                        return;
                    }

                    m_dataCollector.FindNextBinTimes(currentChannel);

                    if (worker.CancellationPending)
                    {
                        currentChannel.textWriter?.Close();
                        e.Cancel = true;
                        return;
                    }

                    m_dataCollector.GetDataBinFiles(currentChannel);

                    if (worker.CancellationPending)
                    {
                        currentChannel.textWriter?.Close();
                        e.Cancel = true;
                        return;
                    }

                    m_dataCollector.FindMinTimesInData(currentChannel);

                    if (worker.CancellationPending)
                    {
                        currentChannel.textWriter?.Close();
                        e.Cancel = true;
                        return;
                    }

                    m_dataCollector.WriteAllData(currentChannel);

                    if (worker.CancellationPending)
                    {
                        currentChannel.textWriter?.Close();
                        e.Cancel = true;
                        return;
                    }

                    // The inner loop repeats until CheckChannelComplete returns true for this
                    // channel.
                    channelComplete = m_dataCollector.CheckChannelComplete(currentChannel);

                }
                // Closes this channel's file before the next channel starts.
                currentChannel.textWriter.Close();
            }

        }

        private void downloadDataBW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            m_parentForm.updateProgressBar(e.ProgressPercentage);
        }
        
        /// <summary>
        /// Disposes the worker, re-enables the controls and clears downloadingData whatever the
        /// outcome. On error every selected channel's writer is closed, since an exception skips
        /// the close calls in DoWork. Cancelled runs already closed their current writer in DoWork.
        /// </summary>
        private void DownloadData_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            m_currentBGWorker.Dispose();
            m_currentBGWorker = null;

            m_parentForm.enableSensorDownloadControls(true);
            m_downloadingData = false;   // just to ensure this flag gets reset;

            if (e.Cancelled)
            {
                m_parentForm.setStatusText("Download Cancelled");
                return;
            }

            if (e.Error != null)
            {
                foreach (Channel chan in m_dataCollector.channelsToDownload)
                {
                    chan.textWriter?.Close();
                }
                m_parentForm.setStatusText("Download Failed");
                return;
            }

            m_parentForm.setStatusText("Download Complete");
        }
        #endregion

        #region URL HTTP Requests
        /// <summary>
        /// Example URL: sensor "S1", channel "ch1", type "hertz", rate 256 and timestamp t give
        /// "/remote/device/nextFile/S1/ch1/hertz-256/t". On success the open response stream is
        /// handed back through binTimesResult without being read or closed here, so the caller owns
        /// it. On failure a message is shown, -1 is returned and binTimesResult is left unchanged.
        /// </summary>
        public int NextBinTime(Partition partition, string timestamp, ref Stream binTimesResult)
        {
            int sampleRate = partition.sampleRate;
            string sampleRateType = partition.sampleRateType;
            string channelName = partition.parentChannel.name;
            string sensorName = partition.parentChannel.parentSensor.name;

            try
            {
                string apiURL = "http://" + m_ipAddress + 
                                "/remote/device/nextFile/" + 
                                sensorName + "/" + 
                                channelName + "/" +
                                sampleRateType + "-" + sampleRate +"/" +
                                timestamp;

                HttpWebRequest request = WebRequest.Create(apiURL) as HttpWebRequest;
                request.Method = "GET";

                // create cookie container for later data downloading
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(m_cookies);

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                m_cookies.Add(response.Cookies);

                binTimesResult = response.GetResponseStream();

                return 0;

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: \n" + ex.Message,
                                                      "Error",
                                                      System.Windows.Forms.MessageBoxButtons.OK);
                return -1;
            }
        }

        /// <summary>
        /// Uses the same path scheme as NextBinTime but under "/remote/device/sensor/databin/". The
        /// caller's stream must be writable; bytes are appended at its current position. If an
        /// error occurs partway, the bytes already copied stay in data and -1 is returned.
        /// </summary>
        public int GetBinData(Partition partition,
                               string timestamp,
                               ref MemoryStream data)
        {
            int sampleRate = partition.sampleRate;
            string sampleRateType = partition.sampleRateType;
            string channelName = partition.parentChannel.name;
            string sensorName = partition.parentChannel.parentSensor.name;

            try
            {
                string apiURL = "http://" + m_ipAddress +
                                "/remote/device/sensor/databin/" + 
                                sensorName + "/" + 
                                channelName + "/" + 
                                sampleRateType + "-" + sampleRate + "/" + 
                                timestamp;

                HttpWebRequest request = WebRequest.Create(apiURL) as HttpWebRequest;
                request.Method = "GET";

                // create cookie container for later data downloading
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(m_cookies);

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                m_cookies.Add(response.Cookies);

                Stream responseStream = response.GetResponseStream();

                byte[] buffer = new byte[4096];
                int bytesRead;

                // Copies the body in 4096-byte chunks until Read returns 0 at the end of the
                // stream.
                while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.Write(buffer, 0, bytesRead);
                }
                response.Close();
                // Rewinds so the caller can read the body from the start without seeking first.
                data.Seek(0, SeekOrigin.Begin);

                return 0;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error loading sensor data: \n" + ex.Message,
                                                      "Error",
                                                      System.Windows.Forms.MessageBoxButtons.OK);
                return -1;
            }
        }
        #endregion
        

        private string m_ipAddress;
        private string m_username;
        private string m_password;
        /// <summary>
        /// Written on the worker thread and read in GetSensorsXML_Completed after the worker has
        /// finished.
        /// </summary>
        private string m_sensorsXmlString;
        /// <summary>
        /// Merged with the cookies from each response, so the collection gathers every cookie seen
        /// since construction.
        /// </summary>
        private CookieCollection m_cookies;

        private DataDownloaderForm m_parentForm;
        private DataCollector m_dataCollector;

        private bool m_downloadingData;

        /// <summary>
        /// Holds only the most recently started worker; each start overwrites it and the completed
        /// handlers set it back to null.
        /// </summary>
        private BackgroundWorker m_currentBGWorker;

         
    }//END CLASS
}//END NAMESPACE
