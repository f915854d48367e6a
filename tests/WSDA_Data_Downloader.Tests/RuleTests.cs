/*
 * Checks single rules of DataCollector, Channel and Partition directly, without the station, using
 * records and partitions built in memory. DataCollector is made with two nulls where the rule
 * needs no form. Only the XML test opens a Session, because a refused list is reported in a
 * message box.
 */
using System.IO;
using Xunit;

namespace WSDA_Data_Downloader.Tests
{
    /// <summary>The rules that the download rests on, with records that the tests build.</summary>
    public class RuleTests
    {
        private static MemoryStream Records(params long[] timestamps)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(data);
            foreach (long timestamp in timestamps)
            {
                writer.Write(timestamp);
                writer.Write(1.5f);
            }
            return data;
        }

        [Fact]
        public void FindTimestampGivesTheFirstRecordAtOrAboveATime()
        {
            DataCollector collector = new DataCollector(null, null);
            MemoryStream data = Records(1000, 1010, 1020, 1500, 1900, 1950, 2000);
            // Position starts at record 2, so the final assert can show that FindTimestamp puts it
            // back.
            data.Position = 24;
            long offset = -1;

            // 1600 falls between 1500 (index 3) and 1900 (index 4), so the search gives index 4,
            // offset 48.
            collector.FindTimestamp(1600, data, ref offset);
            Assert.Equal(4 * 12, offset);
            // An exact match gives that record itself: index 3, offset 36.
            collector.FindTimestamp(1500, data, ref offset);
            Assert.Equal(3 * 12, offset);
            collector.FindTimestamp(500, data, ref offset);
            Assert.Equal(0, offset);
            // Above every record, the offset is the stream length, 7 × 12 = 84.
            collector.FindTimestamp(2500, data, ref offset);
            Assert.Equal(data.Length, offset);
            Assert.Equal(24, data.Position);
        }

        [Fact]
        public void FindTimeRangeToWriteStopsTheLowestPartitionAtTheNextLowest()
        {
            Channel chan = new Channel("ch1");
            // The partitions are added with minimum times out of order, and all end at 1000.
            foreach (long minimum in new long[] { 100, 250, 180 })
            {
                Partition pending = new Partition(chan) { endTime = 1000 };
                pending.bin.minDataTime = minimum;
                chan.AddPartition(pending);
            }
            Partition part = null;
            long fromTime = 0, endTime = 0;

            new DataCollector(null, null).FindTimeRangeToWrite(chan, ref part, ref fromTime, ref endTime);

            Assert.Same(chan.partitions[0], part);
            Assert.Equal(100, fromTime);
            // The range ends at 180, the next lowest start, not at the partition's own endTime of
            // 1000.
            Assert.Equal(180, endTime);
        }

        [Fact]
        public void TimestampsAndSampleRatesAreWrittenAsText()
        {
            Assert.Equal("07/14/17 02:40:00.123456789", new DataCollector(null, null).BuildTimestampString(1500000000123456789));
            // The fraction keeps all nine nanosecond digits, including trailing zeros.
            Assert.Equal("07/14/17 02:40:00.999600000", new DataCollector(null, null).BuildTimestampString(1500000000999600000));
            Assert.Equal("10 Hz", new Partition(null) { sampleRateType = "hertz", sampleRate = 10 }.GetSampleRateString());
            Assert.Equal("1 sample per 500 milliseconds",
                new Partition(null) { sampleRateType = "milliseconds", sampleRate = 500 }.GetSampleRateString());
        }

        [Fact]
        public void ParseSensorsXmlRefusesAListMissingAnElement()
        {
            using (Session session = new Session())
            {
                DataCollector collector = new DataCollector(session.Form, null);
                // The first list has a sensor without a name element. The second is not
                // well-formed XML. Each gives -1 and one box captioned "Error".
                Assert.Equal(-1, collector.ParseSensorsXML("<sensors><sensor><channels/></sensor></sensors>"));
                Assert.Equal(-1, collector.ParseSensorsXML("<sensors><sensor>"));
                Assert.Equal(new[] { "Error", "Error" }, session.Boxes);
            }
        }
    }
}
