/*
 * Turns the device's sensor XML into Sensor, Channel and Partition objects, then downloads the
 * selected channels bin by bin into per-channel text files of "timestamp,value" lines. Binary bins
 * hold 12-byte records, an 8-byte timestamp followed by a 4-byte float, and a bin's stream
 * position marks how much of it has already been written. The download methods share state on each
 * Partition and its Bin: FindNextBinTimes sets bin.binTime, GetDataBinFiles fetches data for that
 * time, FindMinTimesInData reads the next unread timestamp into minDataTime, and WriteAllData uses
 * those values to write the partition whose data comes first. Cancellation is polled on the
 * BackgroundWorker throughout, and progress goes to both the worker and the form's status text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;

namespace WSDA_Data_Downloader
{
    /// <summary>
    /// Holds the parsed sensor tree and the user's channel selection for one connection.
    /// ResetSensorsForRefresh discards the tree, while ResetChannelsForDownload keeps it and clears
    /// only the download state.
    /// </summary>
    class DataCollector
    {
        /// <summary>
        /// Return code for a cancel seen on the worker, distinct from the -1 used for no data or
        /// failure. FindNextBinTimes, WriteAllData, Write and WriteToFile return it, but
        /// GetDataBinFiles and FindMinTimesInData return -1 on cancel instead.
        /// </summary>
        public const int threadCanceled = -200;

        /// <summary>
        /// Every sensor parsed since the last ResetSensorsForRefresh. ParseSensorsXML appends to
        /// it, so a second parse without a reset keeps the earlier sensors as well.
        /// </summary>
        private List<Sensor> m_Sensors;
        private DataDownloaderForm m_parentForm;
        private string m_dirPath;
        /// <summary>
        /// Subset filled by setChannelsToDownload, and also the set that UpdateProgress averages
        /// over.
        /// </summary>
        private List<Channel> m_ChannelsToDownload;
        private DeviceCommunicator m_DeviceComm;
        /// <summary>
        /// Must be assigned before any download method runs, because they read its
        /// CancellationPending and UpdateProgress calls ReportProgress on it without a null check.
        /// </summary>
        private BackgroundWorker m_bgWorker;
        /// <summary>
        /// Last percentage passed to ReportProgress. UpdateProgress compares against it to skip
        /// reports until the whole-number progress has grown by more than one point.
        /// </summary>
        private int m_percentComplete;

        public DataCollector(DataDownloaderForm mainForm, DeviceCommunicator comm)
        {
            m_Sensors = new List<Sensor>();
            m_ChannelsToDownload = new List<Channel>();
            m_DeviceComm = comm;
            m_parentForm = mainForm;
            m_percentComplete = 0;
        }

        public BackgroundWorker bgWorker
        {
            get { return m_bgWorker; }
            set { m_bgWorker = value; }
        }

        public List<Channel> channelsToDownload
        {
            get { return m_ChannelsToDownload; }
        }

        public string dirPath
        {
            get
            {
                return m_dirPath;
            }
            set
            {
                m_dirPath = value;
            }
        }

        /// <summary>
        /// Prepares the same parsed sensors for another download. The selection is emptied and
        /// every channel and partition, selected or not, is reset, so setChannelsToDownload must be
        /// called again afterwards.
        /// </summary>
        public void ResetChannelsForDownload()
        {
            m_ChannelsToDownload.Clear();

            foreach (Sensor sensor in m_Sensors)
            {
                foreach (Channel chan in sensor.channels)
                {
                    chan.ResetChannelInfo();

                    foreach (Partition part in chan.partitions)
                    {
                        part.ResetPartitionInfo();
                    }
                }
            }

            m_percentComplete = 0;
        }

        /// <summary>
        /// Drops the whole parsed tree, so channels and partitions from the previous parse are no
        /// longer reachable from here.
        /// </summary>
        public void ResetSensorsForRefresh()
        {
            m_ChannelsToDownload.Clear();
            m_Sensors.Clear();
        }

        /// <summary>
        /// Looks up each checked list index among all channels and appends the matches in the order
        /// the indices are given. The list is not cleared first, so calling twice without a reset
        /// adds channels twice; an index matching no channel is skipped.
        /// </summary>
        public void setChannelsToDownload(List<int> channelIndices)
        {
            foreach (int ind in channelIndices)
            {
                foreach (Sensor sens in m_Sensors)
                {
                    List<Channel> channels = sens.channels;
                    foreach (Channel chan in channels)
                    {
                        if (chan.listIndex == ind)
                        {
                            m_ChannelsToDownload.Add(chan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects a root &lt;sensors&gt; with &lt;sensor&gt; elements. Each holds &lt;name&gt; and
        /// &lt;channels&gt;/&lt;channel&gt; elements, which hold &lt;name&gt; and
        /// &lt;partitions&gt;/&lt;partition&gt; elements carrying startTime, endTime,
        /// sampleRateType and sampleRate. Returns 0 on success and -1 after showing a message box.
        /// </summary>
        public int ParseSensorsXML(string xmlString)
        {
            XmlDocument topDoc = new XmlDocument();
            
            try
            {
                 topDoc.LoadXml(xmlString);
            }
            catch (XmlException)
            {
                MessageBox.Show("Error: Failed to load the Channel information!", "Error", MessageBoxButtons.OK);
                return -1;
            }

            // A missing element makes the XmlNode indexer return null, and a bad number makes
            // Parse throw; either case lands in the catch below. Sensors and list entries added
            // before the failure are kept.
            try
            {
                XmlNodeList sensors = topDoc.SelectNodes("/sensors/sensor");

                foreach (XmlNode sensor in sensors)
                {
                    string sensName = sensor["name"].InnerText;
                    Sensor sens = new Sensor(sensName);

                    XmlNodeList channels = sensor.SelectNodes("./channels/channel");

                    foreach (XmlNode channel in channels)
                    {
                        string chanName = channel["name"].InnerText;
                        Channel chan = new Channel(chanName);
                        chan.parentSensor = sens;

                        XmlNodeList partitions = channel.SelectNodes("./partitions/partition");

                        foreach (XmlNode partition in partitions)
                        {
                            long startTime = long.Parse(partition["startTime"].InnerText);
                            long endTime = long.Parse(partition["endTime"].InnerText);
                            string sampleRateType = partition["sampleRateType"].InnerText;
                            int sampleRate = int.Parse(partition["sampleRate"].InnerText);

                            Partition part = new Partition(chan);
                            part.startTime = startTime;
                            part.endTime = endTime;
                            part.sampleRateType = sampleRateType;
                            part.sampleRate = sampleRate;
                            chan.AddPartition(part);
                        }

                        // Each channel goes into the form's list as it is parsed, and the returned
                        // index is what setChannelsToDownload later matches against the checked
                        // indices.
                        int listInd = m_parentForm.addToChannelsList(chan.ToString());
                        chan.listIndex = listInd;
                        sens.AddChannel(chan);
                    }
                    m_Sensors.Add(sens);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: \n" + ex.Message, "Error", MessageBoxButtons.OK);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Hands out the partition's cached bin times one at a time through binTimesIndex, asking
        /// the device for more once the cache is used up. Returns 0 with binTime set, or -1 with
        /// binTime untouched. Example: with 3 cached times and index 3, lastIndex 2 is exceeded, so
        /// times after binTimes[2] are requested; if two arrive, binTimes[3] is returned and the
        /// index becomes 4.
        /// </summary>
        public int GetNextBinTime(Partition part, ref string binTime)
        {
            int numberOfSampleTimes = part.binTimes.Count;
            int lastIndex = numberOfSampleTimes - 1;
            int nextTimeIndex = part.binTimesIndex;

            // With an empty cache lastIndex would be -1; clamping it keeps the comparison valid,
            // and the count check below catches the empty case.
            if (lastIndex < 0)
            {
                lastIndex = 0;
            }

            if (nextTimeIndex > lastIndex || numberOfSampleTimes == 0)
            {
                if (part.doneGettingBinTimes)
                {
                    return -1;
                }
                string lastBinTime;

                // Nothing is cached yet, so the request starts from time "0".
                if (numberOfSampleTimes <= 0)
                {
                    lastBinTime = "0";
                }
                else
                {
                    lastBinTime = part.binTimes[lastIndex];
                }

                RequestNextBinTimes(part, lastBinTime);

                // If the request added no times, the cache is still exhausted and there is nothing
                // to return, even when doneGettingBinTimes was not set.
                if (part.binTimes.Count == numberOfSampleTimes)
                {
                    return -1;
                }

                binTime = part.binTimes[nextTimeIndex];
                part.binTimesIndex++;
            }
            else
            {
                binTime = part.binTimes[nextTimeIndex];
                part.binTimesIndex++;
            }

            return 0;
        }

        /// <summary>
        /// Reads one bin time per line from the device's reply and caches them on the partition. An
        /// empty reply, or a time past the partition's endTime, sets doneGettingBinTimes so
        /// GetNextBinTime stops asking. Always returns 0.
        /// </summary>
        public int RequestNextBinTimes(Partition part, string startTime)
        {
            Stream binTimeStream = null;
            m_DeviceComm.NextBinTime(part, startTime, ref binTimeStream);
            StreamReader binTimeReader = new StreamReader(binTimeStream);

            if (binTimeReader.EndOfStream)
            {
                part.doneGettingBinTimes = true;
                binTimeReader.Close();
                return 0;
            }

            while (!binTimeReader.EndOfStream)
            {
                string line = binTimeReader.ReadLine();
                // The line is scaled by 1000 before it is compared with endTime (Write compares it
                // with data timestamps the same way), but the unscaled line is what gets cached.
                long binTimeTicks = long.Parse(line) * 1000;

                if (binTimeTicks > part.endTime)
                {
                    part.doneGettingBinTimes = true;
                    break;
                }

                part.AddBinTime(line);
            }
            binTimeReader.Close();
            return 0;
        }

        /// <summary>
        /// Advances every partition whose current bin is missing or fully read to its next bin
        /// time. A partition with no next time is marked finished, and its binTime is still
        /// overwritten, with the empty string in that case. Partitions with unread data keep their
        /// bin.
        /// </summary>
        public int FindNextBinTimes(Channel chan)
        {
            foreach (Partition part in chan.partitions)
            {
                if (m_bgWorker.CancellationPending)
                {
                    return threadCanceled;
                }

                if (part.bin.data == null || part.bin.data.Position >= part.bin.data.Length)
                {
                    string nextBinTime = "";
                    int retCode = GetNextBinTime(part, ref nextBinTime);

                    if (retCode != 0)
                    {
                        part.finished = true;
                    }
                    part.bin.binTime = nextBinTime;
                }
            }
            return 0;
        }

        /// <summary>
        /// Downloads data for each partition's bin.binTime unless the partition is finished or its
        /// current bin still has unread bytes. A zero-length bin counts as used up and is fetched
        /// again, and assigning bin.data closes the stream it replaces.
        /// </summary>
        public int GetDataBinFiles(Channel chan)
        {
            foreach (Partition part in chan.partitions)
            {
                if (m_bgWorker.CancellationPending)
                {
                    return -1;
                }

                bool getDataFile = true;

                if (part.bin.data != null)
                {
                    long dataLength = part.bin.data.Length;
                    long dataPosition = part.bin.data.Position;

                    if ((dataLength != 0) && (dataPosition < dataLength))
                    {
                        getDataFile = false;
                    }
                }
                
                if(part.finished)
                {
                    getDataFile = false;
                }

                if (getDataFile)
                {
                    MemoryStream dataFile = new MemoryStream();
                    m_DeviceComm.GetBinData(part, part.bin.binTime, ref dataFile);
                    part.bin.data = dataFile;
                }
            }
            return 0;
        }

        /// <summary>
        /// For each partition not done writing, stores the timestamp at the bin's current read
        /// position; WriteAllData orders partitions by these values. Every partition must already
        /// have bin.data set, because Length is read without a null check. An empty bin keeps its
        /// earlier minDataTime.
        /// </summary>
        public int FindMinTimesInData(Channel chan)
        {
            foreach (Partition part in chan.partitions)
            {
                if (m_bgWorker.CancellationPending)
                {
                    return -1;
                }

                long dataLength = part.bin.data.Length;

                if (dataLength != 0 && !part.doneWritingData)
                {
                    long min = part.bin.findMinTime();
                    part.bin.minDataTime = min;
                }
            }

            return 0;
        }

        /// <summary>
        /// One call writes one stretch of one channel: the partition whose next timestamp is
        /// lowest, from that timestamp up to the next partition's start or its own endTime. Returns
        /// -1 when the chosen partition is past its end, threadCanceled after closing the channel's
        /// writer, and 0 otherwise.
        /// </summary>
        public int WriteAllData(Channel chan)
        {
            // The output path is built from dirPath on the first write for the channel, so dirPath
            // must be set by then.
            if (chan.filePath == "")
            {
                chan.BuildFilePath(m_dirPath);
            }

            // Placeholder that FindTimeRangeToWrite replaces with one of the channel's partitions
            // whenever any partition is still not done writing.
            Partition part = new Partition(chan);
            long fromTime = 0;
            long endTime = 0;

            FindTimeRangeToWrite(chan, ref part, ref fromTime, ref endTime);

            if (part.doneWritingData)
            {
                return -1;
            }
            else
            {
                if (Write(part, fromTime, endTime) == threadCanceled)
                {
                    chan.textWriter.Close();
                    return threadCanceled;
                }
            }

            return 0;
        }

        /// <summary>
        /// Chooses the partition to write next and its window from fromTime to endTime. Zero means
        /// unset for lowFrom and nextFrom, so a minDataTime of 0, which findMinTime returns for an
        /// unreadable bin, is treated as no value. Example with minDataTimes A 500, B 300, C 400: A
        /// sets low to 500; B moves 500 to next and becomes low 300; C only lowers next to 400. B
        /// is then written from 300 to 400.
        /// </summary>
        public int FindTimeRangeToWrite(Channel chan, ref Partition part, ref long fromTime, ref long endTime)
        {
            long lowFrom = 0;
            long nextFrom = 0;

            // With a single partition there is nothing to interleave, so the window runs to the
            // partition's end.
            if (chan.partitions.Count == 1)
            {
                part = chan.partitions[0];

                fromTime = part.bin.minDataTime;
                endTime = part.endTime;

                // Data starting past the partition's end is skipped by moving the stream to its
                // end, which later reads as fully consumed.
                if (fromTime > endTime)
                {
                    part.doneWritingData = true;
                    part.bin.data.Position = part.bin.data.Length;
                }

                return 0;
            }

            foreach (Partition minTimePart in chan.partitions)
            {
                if (minTimePart.doneWritingData)
                {
                    continue;
                }

                long minDataTime = minTimePart.bin.minDataTime;

                if (lowFrom == 0 || minDataTime < lowFrom)
                {
                    nextFrom = lowFrom;
                    lowFrom = minDataTime;
                    part = minTimePart;
                }
                else if ((lowFrom != 0 && nextFrom == 0) || minDataTime < nextFrom)
                {
                    nextFrom = minDataTime;
                }
            }

            // Only one partition still has data, so it may write up to its own end.
            if (lowFrom != 0 && nextFrom == 0)
            {
                nextFrom = part.endTime;
            }

            fromTime = lowFrom;
            endTime = nextFrom;

            // The window never passes the chosen partition's end. Data starting beyond the end is
            // dropped in the same way as in the single-partition case.
            if (fromTime > part.endTime)
            {
                part.doneWritingData = true;
                part.bin.data.Position = part.bin.data.Length;
            }
            else if (endTime > part.endTime)
            {
                endTime = part.endTime;
            }

            return 0;
        }

        /// <summary>
        /// Writes the partition's data from its current position up to the first record at or after
        /// maxTime, fetching following bins until the window is reached. Each pass peeks at the
        /// next bin time. A missing time, or one past endTime, ends the partition; a time past
        /// maxTime means the current bin holds the window's end.
        /// </summary>
        public int Write(Partition part, long minTime, long maxTime)
        {
            long ticks = 0;
            string timeOfBin = "";
            long dataLength = 0;
            long currentPosition = 0;
            bool done_with_file = false;

            do
            {
                if (m_bgWorker.CancellationPending)
                {
                    return threadCanceled;
                }

                // An empty bin gives nothing to write, and returning -1 here leaves the partition
                // unchanged.
                if (part.bin.data.Length == 0)
                { 
                    return -1;
                }

                dataLength = part.bin.data.Length;
                currentPosition = part.bin.data.Position;

                timeOfBin = "0";
                MemoryStream nextDataBin = new MemoryStream();
                int retCode = GetNextBinTime(part, ref timeOfBin);
                // When GetNextBinTime returns -1, timeOfBin stays "0", so ticks is 0 and only
                // retCode marks the end.
                ticks = long.Parse(timeOfBin) * 1000;

                if (retCode != 0 || ticks > part.endTime)
                {
                    part.finished = true;
                    done_with_file = true;
                }

                if (ticks > maxTime || retCode != 0)
                {
                    // With a zero-width window dataLength is set to the start position, and
                    // WriteToFile widens that to exactly one record.
                    if (minTime == maxTime)
                    {
                        // Empty file but need to increment for next printed bin
                        dataLength = currentPosition;
                    }
                    else
                    {
                        // Cuts the write at the first record whose timestamp is at or above
                        // maxTime, leaving that record for the partition starting there. If every
                        // record is lower, dataLength becomes the stream length.
                        FindTimestamp(maxTime, part.bin.data, ref dataLength);
                    }
                }

                if (m_bgWorker.CancellationPending)
                {
                    return threadCanceled;
                }

                // Writing advances the bin's stream, so the position afterwards shows whether the
                // bin is used up.
                if ((WriteToFile(part, currentPosition, dataLength)) == threadCanceled)
                {
                    return threadCanceled;
                }

                // A used-up bin is replaced by the data for the peeked time, which becomes the
                // current bin on the next pass.
                if (!done_with_file && part.bin.data.Position >= part.bin.data.Length)
                {
                    m_DeviceComm.GetBinData(part, timeOfBin, ref nextDataBin);
                    part.bin.binTime = timeOfBin;
                    part.bin.data = nextDataBin;
                }
                else if (retCode == 0 && ticks > maxTime)
                {
                    // That bin stays unfetched, so its time is handed out again on the next pass.
                    part.binTimesIndex--;
                }
            }
            while (ticks < maxTime && !done_with_file);

            return 0;
        }

        /// <summary>
        /// Writes the channel header once, then one "timestamp,value" line per 12-byte record from
        /// startTimestampPos up to, but not including, endTimestampPos. It stops early when fewer
        /// than 12 bytes remain. Positions must fall on record boundaries. Equal positions are
        /// widened by one byte so that exactly one record is written: start 24 and end 24 become 24
        /// and 25, and the record at 24 is written.
        /// </summary>
        public int WriteToFile(Partition part, long startTimestampPos, long endTimestampPos)
        {
            if (startTimestampPos == endTimestampPos)
            {
                endTimestampPos++;
            }

            TextWriter writer = part.parentChannel.textWriter;
            BinaryReader reader;

            if (!part.parentChannel.wroteHeader)
            {
                if (m_bgWorker.CancellationPending)
                {
                    writer.Close();
                    return threadCanceled;
                }
                writer.Write(part.parentChannel.BuildFileHeader());
                part.parentChannel.wroteHeader = true;
            }

            reader = new BinaryReader(part.bin.data);

            long dataLength = part.bin.data.Length;

            // The reader shares the bin's stream, so this moves the bin's own position too and
            // leaves it after the last record written.
            reader.BaseStream.Position = startTimestampPos;

            long position = startTimestampPos;

            while (position < endTimestampPos && position <= dataLength - 12)
            {
                if (m_bgWorker.CancellationPending)
                {
                    writer.Close();
                    return threadCanceled;
                }

                long timestamp = reader.ReadInt64();
                // Progress is updated for each record, while the overall figure in UpdateProgress
                // is recomputed once per call.
                part.UpdateProgress(timestamp);
                position += 8;
                float data = reader.ReadSingle();

                position += 4;

                string timestampString = BuildTimestampString(timestamp);

                writer.Write(timestampString + ",");
                writer.Write(data);
                writer.WriteLine();
            }

            UpdateProgress();
            return 0;
        }

        /// <summary>
        /// Averages partition progress within each channel, then across the selected channels. The
        /// worker gets a report only when the whole-number value has risen by more than one point:
        /// with 10 last reported, 11.7 sends nothing and 12.3 sends 12. The status text is set
        /// through BeginInvoke, so it runs on the form's thread.
        /// </summary>
        public void UpdateProgress()
        {
            double progress = 0;

            foreach (Channel chan in m_ChannelsToDownload)
            {
                foreach (Partition part in chan.partitions)
                {
                    progress += part.progress / chan.partitions.Count;
                }
            }
            progress /= m_ChannelsToDownload.Count;

            int progressInt = (int)progress;

            if (progressInt - m_percentComplete > 1)
            {
                m_percentComplete = progressInt;
                m_bgWorker.ReportProgress(progressInt);
            }
            string progressStr = string.Format("{0:0.00}", progress);
            m_parentForm.BeginInvoke(new MethodInvoker(
                delegate
                {
                    m_parentForm.setStatusText("Downloading Data... " + progressStr + " %");
                }));
        }

        /// <summary>
        /// A channel is complete only when every partition is finished and its current bin is fully
        /// read. Partitions meeting both conditions are marked doneWritingData, even when other
        /// partitions keep the channel incomplete.
        /// </summary>
        public bool CheckChannelComplete(Channel chan)
        {
            bool retVal = true;

            foreach (Partition part in chan.partitions)
            {
                if (!part.finished)
                {
                    retVal = false;
                    continue;
                }
                else if (part.bin.data.Position < part.bin.data.Length)
                {
                    retVal = false;
                    continue;
                }

                part.doneWritingData = true;
            }

            return retVal;
        }

        /// <summary>
        /// Treats the timestamp as nanoseconds since 1970-01-01, with no time zone applied. The
        /// date part takes the whole seconds, while the fraction comes from the exact
        /// remainder: 1500000000123456789 ends in .123456789.
        /// </summary>
        public string BuildTimestampString(long timestamp)
        {
            string timestampString;
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            long seconds = timestamp / 1000000000;

            date = date.AddSeconds(seconds);

            long nanoSeconds = timestamp % 1000000000;
            // Padding keeps the fraction at nine digits, so a remainder of 5 prints as .000000005.
            string nanoSecondsStr = nanoSeconds.ToString().PadLeft(9, '0');
            // The "/" and ":" in this custom format are replaced by the current culture's date and
            // time separators.
            timestampString = date.ToString("MM/dd/yy HH:mm:ss")
                                        + "." + nanoSecondsStr;

            return timestampString;
        }

        // Searches for the position of the nearest timestamp at or above the given time.
        public int FindTimestamp(long timestamp, MemoryStream data, ref long timestampPos)
        {
            // The search always covers the whole stream from byte 0. Every return leaves the
            // stream position as it found it, because Write and WriteToFile rely on that position.
            long currReadPosition = data.Position;
            long dataLength = data.Length;

            // Check to make sure its not an empty file
            if (dataLength <= 0)
                return -1;

            // Fraction of the way between the low and high timestamps
            // where the searched timestamp is expected.
            double value = 0;

            // 0 <= low <= index < High <= size
            long low = 0;
            long high = 0;
            long index = 0;

            // The timestamp values at each index point.
            // The lowest timestamp value, value at current mid, highest timestamp value.
            // These values are how we adjust the indexing variables.
            long lowTS = 0;
            long highTS = 0;
            long mid = 0;

            // Index of the last whole record: 60 bytes hold records 0 to 4, so high is 4.
            high = ((dataLength) / 12) - 1;
            BinaryReader dataReader = new BinaryReader(data);

            // Must be at the start of the binary data
            dataReader.BaseStream.Seek(0, SeekOrigin.Begin);

            // Case if there is 1 item
            if (high == 0)
            {
                highTS = dataReader.ReadInt64();
                if (highTS >= timestamp)
                {
                    timestampPos = high * 12;
                }
                else
                {
                    timestampPos = dataLength;
                }
                data.Position = currReadPosition;
                return 0;
            }

            // check if we should return the first element
            lowTS = dataReader.ReadInt64();

            if (lowTS >= timestamp)
            {
                data.Position = currReadPosition;
                timestampPos = low * 12;
                return 0;
            }

            // Check if we should return the high value
            dataReader.BaseStream.Seek((high) * 12, SeekOrigin.Begin);
            highTS = dataReader.ReadInt64();

            // Every record is below the target, so the answer is one past the data, which is
            // dataLength.
            if (highTS < timestamp)
            {
                data.Position = currReadPosition;
                timestampPos = dataLength;
                return 0;
            }
            else if (highTS == timestamp)
            {
                data.Position = currReadPosition;
                timestampPos = high * 12;
                return 0;
            }

            while (true)
            {

                // Once low and high are consecutive, we return high value. Must be greater
                if (high - low == 1)
                {
                    data.Position = currReadPosition;
                    timestampPos = high * 12;
                    return 0;
                }

                // The guess is placed in proportion to where the target sits between lowTS and
                // highTS, which stay strictly below and above it. With low 0 at 100, high 10 at
                // 1100 and target 600, value is 0.5 and index is 1 + 8*0.5 = 5. The +1 and -2 keep
                // index strictly between low and high, so the range shrinks on every pass.
                value = (1.0 * (timestamp - lowTS)) / (1.0 * (highTS - lowTS));
                index = low + 1 + (int)((high - low - 2) * value);
                dataReader.BaseStream.Seek((index) * 12, SeekOrigin.Begin);
                mid = dataReader.ReadInt64();

                if (mid < timestamp)
                {
                    low = index;
                    lowTS = mid;
                }
                else if (mid > timestamp)
                {
                    high = index;
                    highTS = mid;
                }
                else
                {
                    break;
                }
            }
            // Exact match found; restore the original read position
            data.Position = currReadPosition;
            timestampPos = index * 12;
            return 0;
        }
    }

    /// <summary>
    /// One downloaded chunk of a partition's data: the bin time it was requested with, its bytes,
    /// and the timestamp of its next unread record.
    /// </summary>
    class Bin
    {
        private string m_binTime;
        private MemoryStream m_data;
        private long m_minDataTime;

        public Bin()
        {
            m_binTime = "0";
        }

        public MemoryStream data
        {
            get
            {
                return m_data;
            }
            set
            {
                // Assigning a new stream closes the old one, so the Bin owns its stream and a
                // replaced stream must not be used again.
                if (m_data != null)
                {
                    m_data.Close();
                }

                m_data = value;
            }
        }

        public string binTime
        {
            get
            {
                return m_binTime;
            }
            set
            {
                m_binTime = value;
            }
        }

        public long minDataTime
        {
            get
            {
                return m_minDataTime;
            }
            set
            {
                m_minDataTime = value;
            }
        }

        /// <summary>
        /// Peeks at the 8-byte timestamp at the current position and steps back, so the read
        /// position is unchanged. With fewer than 8 bytes left it returns 0, which
        /// FindTimeRangeToWrite treats as no value.
        /// </summary>
        public long findMinTime()
        {
            BinaryReader reader = new BinaryReader(m_data);
            long minTime = 0;

            try
            {
                minTime = reader.ReadInt64();
                reader.BaseStream.Position -= 8;
            }
            // If there is an error reading the data, this should mean
            // that it doesn't contain a valid 8 byte timestamp, and we
            // don't want to print it out.
            catch (System.IO.EndOfStreamException)
            {
                return 0;
            }

            return minTime;
        }
    }
}
