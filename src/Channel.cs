/*
 * Represents one named channel of a sensor: the Partition objects collected for it, each with its
 * own sample rate, and the CSV file its data goes to. BuildFilePath needs parentSensor set first.
 * It creates a folder per sensor, picks a file name not yet taken and opens an appending writer,
 * which textWriter then exposes. BuildFileHeader describes that file from the sensor name and the
 * partitions' sample rates. ResetChannelInfo clears the path and header flag so a later download
 * can choose a fresh file.
 */
using System;
using System.Collections.Generic;

namespace WSDA_Data_Downloader
{
    class Channel
    {
        private string m_name;
        private List<Partition> m_partitions;
        private Sensor m_parentSensor;
        private int m_listIndex;  // index of this Channel in the listview
        private string m_filePath;
        /// <summary>
        /// Cleared only by the constructor and ResetChannelInfo; callers set it through wroteHeader
        /// once the header is out.
        /// </summary>
        private Boolean m_wroteHeader;
        /// <summary>
        /// Null until BuildFilePath runs, and nothing in this class closes it.
        /// </summary>
        private System.IO.TextWriter m_textWriter;

        public Channel(string name)
        {
            m_name = name;
            m_partitions = new List<Partition>();
            m_filePath = ""; // empty strings are used instead of null
            m_wroteHeader = false;
        }

        /// <summary>
        /// Leaves the partitions, the parent sensor and the writer field untouched.
        /// </summary>
        public void ResetChannelInfo()
        {
            m_filePath = "";
            m_wroteHeader = false;
        }

        public System.IO.TextWriter textWriter
        {
            get { return m_textWriter; }
        }

        public Boolean wroteHeader
        {
            get { return m_wroteHeader; }
            set { m_wroteHeader = value; }
        }

        public string filePath
        {
            get { return m_filePath; }
        }

        /// <summary>
        /// Example: if "Temp.csv" and "Temp-2.csv" already exist in "&lt;folder&gt;/Sensor S1", the
        /// loop settles on "Temp-3.csv". The first retry is "-2" because fileNum starts at 2, so no
        /// "-1" name is ever produced.
        /// </summary>
        public void BuildFilePath(string userFolderPath)
        {
            string sensorName = ToFileNameComponent(m_parentSensor.name);
            string channelFileName = ToFileNameComponent(m_name);

            string baseSensorPath = userFolderPath + "/Sensor " + sensorName;

            if (!System.IO.Directory.Exists(baseSensorPath))
            {
                System.IO.Directory.CreateDirectory(userFolderPath + "/Sensor " + sensorName);
            }

            string filePath = baseSensorPath + "/" + channelFileName + ".csv";

            int fileNum = 2;
            
            while (System.IO.File.Exists(filePath))
            {
                filePath = baseSensorPath + "/" + channelFileName + "-" + fileNum + ".csv";
                ++fileNum;
            }

            m_filePath = filePath;
            // The second argument opens the file in append mode, creating it if needed.
            m_textWriter = new System.IO.StreamWriter(m_filePath, true);

        }

        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars reports with '_', keeping the
        /// length, so "a/b" becomes "a_b" and can sit in one path segment.
        /// </summary>
        private static string ToFileNameComponent(string name)
        {
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; ++i)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Example with sensor "S1", channel "ch1" and partitions of 10 Hz and 100 ms gives
        /// "Sensor,S1", then "Sample Rate,10 Hz,1 sample per 100 milliseconds," (each rate gets a
        /// trailing comma), then a blank line, then "Timestamp (GMT),ch1", every line ending in
        /// CRLF.
        /// </summary>
        public string BuildFileHeader()
        {
            string header;
            string endl = "\r\n"; // File newline

            header = "Sensor," + m_parentSensor.name;
            header += endl;
            
            header += "Sample Rate,";
            foreach (Partition p in m_partitions)
            {
                header += p.GetSampleRateString();
                header += ",";
            }
            header += endl;
            header += endl;

            header += "Timestamp (GMT)," + m_name;
            header += endl;
            return header;
        }

        public void AddPartition(Partition part)
        {
            m_partitions.Add(part);
        }

        public Sensor parentSensor
        {
            get { return m_parentSensor; }
            set { m_parentSensor = value; }
        }
        public List<Partition> partitions
        {
            get { return m_partitions; }
        }

        public int listIndex
        {
            get { return m_listIndex;  }
            set { m_listIndex = value; }
        }

        public string name
        {
            get { return m_name; }
        }

        public override string ToString()
        {
            // Needs parentSensor to be set, like BuildFilePath and BuildFileHeader.
            return "Sensor " + m_parentSensor.name + " - " + m_name;
        }
    }
}
