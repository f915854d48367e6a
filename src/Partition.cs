/*
 * Holds the per-partition state of a channel download: a time range, a sample rate type and value,
 * a Bin, a list of bin timestamp strings with a cursor index, and three completion flags. Other
 * classes set the flags, cursor and time range through the properties; the only logic here is
 * progress and the sample-rate text. ResetPartitionInfo restores the constructor's working state
 * but keeps the parent channel, the time range and the sample rate. UpdateProgress turns a
 * timestamp into a percentage of the start-to-end range.
 */
using System;
using System.Collections.Generic;

namespace WSDA_Data_Downloader
{
    class Partition
    {
        private Channel m_parentChannel;

        /// <summary>
        /// Both default to 0 and are used here only as the bounds of the progress ratio.
        /// </summary>
        private long m_startTime;
        private long m_endTime;

        private string m_sampleRateType;
        private int m_sampleRate;

        private Bin m_bin;
        private bool m_finished;
        private double m_progress;

        /// <summary>
        /// Filled through AddBinTime; m_binTimesIndex is a cursor that other classes move through
        /// it, and the two are reset together.
        /// </summary>
        private List<string> m_binTimes;
        private int m_binTimesIndex;

        private Boolean m_doneGettingBinTimes;
        private Boolean m_doneWritingData;


        public Partition(Channel parentChannel)
        {
            m_parentChannel = parentChannel;
            m_bin = new Bin();

            m_finished = false;

            m_doneGettingBinTimes = false;
            m_doneWritingData = false;

            m_binTimesIndex = 0;
            m_progress = 0.00;

            m_binTimes = new List<string>();
        }

        /// <summary>
        /// Returns the live list. ResetPartitionInfo replaces it, so a reference taken before a
        /// reset does not see later additions.
        /// </summary>
        public List<string> binTimes
        {
            get { return m_binTimes; }
        }

        public Boolean doneWritingData
        {
            get { return m_doneWritingData; }
            set { m_doneWritingData = value; }
        }

        public void AddBinTime(string binTime)
        {
            m_binTimes.Add(binTime);
        }

        public int binTimesIndex
        {
            get { return m_binTimesIndex; }
            set { m_binTimesIndex = value; }
        }

        public Boolean doneGettingBinTimes
        {
            get { return m_doneGettingBinTimes; }
            set { m_doneGettingBinTimes = value; }
        }

        public bool finished
        {
            get { return m_finished; }
            set { m_finished = value; }
        }

        public Bin bin
        {
            get { return m_bin; }
        }

        public Channel parentChannel
        {
            get { return m_parentChannel; }
        }
        
        public long startTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        public long endTime
        {
            get { return m_endTime; }
            set { m_endTime = value; }
        }

        public string sampleRateType
        {
            get { return m_sampleRateType; }
            set { m_sampleRateType = value; }
        }

        public int sampleRate
        {
            get { return m_sampleRate; }
            set { m_sampleRate = value; }
        }

        public double progress
        {
            get { return m_progress; }
        }

        /// <summary>
        /// Replaces the Bin and the list with new objects instead of clearing them.
        /// </summary>
        public void ResetPartitionInfo()
        {
            m_bin = new Bin();

            m_finished = false;

            m_doneGettingBinTimes = false;
            m_doneWritingData = false;

            m_binTimesIndex = 0;
            m_progress = 0.00;

            m_binTimes = new List<string>();
        }

        /// <summary>
        /// Example: start 1000, end 2000 and timestamp 1500 give 50. A timestamp of 2500 gives 150,
        /// which is capped at 100. A timestamp before start gives a negative value, since there is
        /// no lower bound. When start equals end the divisor is 1, so any later timestamp reaches
        /// the cap at once.
        /// </summary>
        public void UpdateProgress(long timestamp)
        {
            double progress;
            double numerator = timestamp - m_startTime;
            double denominator;

            if (m_endTime != m_startTime)
            {
                denominator = m_endTime - m_startTime;
            }
            else
            {
                // avoid dividing by 0
                denominator = 1.0;
            }
            
            progress = (numerator / denominator) * 100;

            m_progress = progress;
            
            if (m_progress > 100.0)
            {
                m_progress = 100.0;
            }
            
        }

        // used for writing file header
        // returns a string representation of the sample rate
        // ie. "1 sample per x milliseconds" or "x Hz"
        // where x is m_sampleRate
        public string GetSampleRateString()
        {
            // Any type other than "hertz" is placed in the text unchanged, so the unit wording
            // comes straight from the stored type, for example "1 sample per 100 milliseconds".
            string sampleRateString;

            // sampleRateType==hertz means it's the new sample rate format
            if (m_sampleRateType == "hertz")
            {
                sampleRateString = m_sampleRate.ToString() + " Hz";
            }
            else
            {
                sampleRateString = "1 sample per " + m_sampleRate.ToString() + " " + m_sampleRateType;
            }

            return sampleRateString;
        }
    }
}
