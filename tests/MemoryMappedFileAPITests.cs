/*
 * Tests MemoryMappedBinaryReaderWriter against maps made by AgentSharedMemory. Before the class
 * runs, the AgentMaps fixture creates the config map with id 1 and an empty content pool of 100
 * records. Every test writes into the same pool in no fixed order, so checks look only at the
 * records a test appended or at counts relative to the header. The tests cover config parsing, the
 * newer-id rule, record round trips, waiting on the content mutex, a full pool and cut names.
 */
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using MemoryMappedFileAPI;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Makes the agent's maps once: the library's static fields open them once per process.
    /// </summary>
    public class AgentMaps
    {
        public AgentMaps()
        {
            // Same sites as the REST tests but in "key=value" form, with tag1.webregexp giving the
            // extra regexp and no timeout line for news.
            AgentSharedMemory.CreateMaps(
                "wbm.sites.shop.host=shop.example.com:443\n" +
                "wbm.sites.shop.tag1.id=Checkout\n" +
                "wbm.sites.shop.tag1.regexp=/checkout\n" +
                "wbm.sites.shop.tag1.webregexp=https,x,/checkout/done\n" +
                "wbm.sites.shop.timeout=30\n" +
                "wbm.sites.news.host=news.example.com:80\n" +
                "wbm.sites.news.tag1.id=Front\n" +
                "wbm.sites.news.tag2.id=Article\n" +
                "wbm.sites.news.tag2.regexp=/article\n");
        }
    }

    /// <summary>
    /// All tests share the maps, so each looks only at the records it wrote itself.
    /// </summary>
    public class MemoryMappedFileAPITests : IClassFixture<AgentMaps>
    {
        private readonly MemoryMappedBinaryReaderWriter Agent = new MemoryMappedBinaryReaderWriter();

        [Fact]
        public void ReadConfigParsesEverySite()
        {
            var config = Agent.ReadConfig(0);

            Assert.Equal(1, config.ConfigID);
            Assert.Equal(2, config.SitesToMonitor.Count);
            var shop = config.SitesToMonitor[0];
            Assert.Equal(new object[] { "shop", "shop.example.com", 30 }, new object[] { shop.FilterName, shop.URL, shop.Timeout });
            Assert.Equal("Checkout", shop.Tags.Single().TagName);
            Assert.Equal(new[] { "/checkout", "/checkout/done" }, shop.Tags[0].RegExp);
            var news = config.SitesToMonitor[1];
            // news has no timeout key, so its Timeout stays 0.
            Assert.Equal(new object[] { "news", "news.example.com", 0 }, new object[] { news.FilterName, news.URL, news.Timeout });
            Assert.Equal(new[] { "Front", "Article" }, news.Tags.Select(tag => tag.TagName));
            Assert.Equal(new[] { "/article" }, news.Tags[1].RegExp);
        }

        [Fact]
        public void ReadConfigReturnsNullUnlessTheIdIsNewer()
        {
            // The map holds id 1: previous ids 1 and 2 are not older, so both give null, while 0
            // gives the config.
            Assert.Null(Agent.ReadConfig(1));
            Assert.Null(Agent.ReadConfig(2));
            Assert.NotNull(Agent.ReadConfig(0));
        }

        [Fact]
        public void WrittenRecordsAreReadBackInOrder()
        {
            Agent.WriteReportData("shop", "Checkout", 250);
            Agent.WriteReportData("news", "Front", 80);

            var records = Agent.ReadReport();
            var now = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Other tests may already have written records, so only the last two are compared.
            var written = records.Skip(records.Count - 2).ToList();
            Assert.Equal(new[] { "shop Checkout 250", "news Front 80" },
                written.Select(r => r.FilterName + " " + r.TagName + " " + r.ServerResponseTime));
            Assert.All(written, r => Assert.InRange(r.TimeStamp, now - 5, now));
            // Every record is expected to carry these fixed address and port values, whatever its
            // filter.
            Assert.All(written, r => Assert.Equal(new object[] { 1111UL, 443 }, new object[] { r.IpAdress, r.TcpPort }));
            // The header's ItemCount must match how many records ReadReport returns.
            Assert.Equal(records.Count, Agent.ReadHeader().ItemCount);
        }

        [Fact]
        public void ReadReportWaitsForTheWriterThatHoldsTheContentMutex()
        {
            // Set once the other thread owns the mutex, so timing starts only while it is held;
            // the 400 ms lower bound leaves slack for the gap between Set and the watch starting.
            var held = new ManualResetEventSlim();
            new Thread(() =>
            {
                using (var mutex = new Mutex(false, "Global\\MM_PguardIEMutex"))
                {
                    mutex.WaitOne();
                    held.Set();
                    Thread.Sleep(500);
                    mutex.ReleaseMutex();
                }
            }).Start();
            held.Wait();
            var watch = Stopwatch.StartNew();
            Agent.ReadReport();
            Assert.InRange(watch.ElapsedMilliseconds, 400, 5000);
        }

        [Fact]
        public void AFullPoolRefusesARecordAndKeepsTheOthers()
        {
            var header = Agent.ReadHeader();
            // Fills from the current ItemCount up to MaxCount (100 with the stub); 3 existing
            // records mean 97 writes.
            for (int i = header.ItemCount; i < header.MaxCount; i++)
            {
                Agent.WriteReportData("shop", "Checkout", 250);
            }
            try
            {
                var first = Agent.ReadReport()[0].FilterName;
                Assert.Throws<InvalidOperationException>(() => Agent.WriteReportData("news", "Front", 80));
                Assert.Equal(header.MaxCount, Agent.ReadHeader().ItemCount);
                Assert.Equal(first, Agent.ReadReport()[0].FilterName);
            }
            finally
            {
                // The agent empties the pool once it has taken the records.
                using (var view = MemoryMappedFile.OpenExisting("Global\\MM_PguardIETagFile").CreateViewAccessor())
                {
                    // Resets ItemCount at header offset 12 to 0 so later tests can write again.
                    view.Write(12, (short)0);
                }
            }
        }

        [Fact]
        public void LongFilterAndTagAreCut()
        {
            Agent.WriteReportData(new string('f', 20), new string('t', 70), 1);

            var record = Agent.ReadReport().Last();
            // A 20-character filter keeps 15 characters; a 70-character tag keeps 60 and gets
            // "..." appended.
            Assert.Equal(new string('f', 15), record.FilterName);
            Assert.Equal(new string('t', 60) + "...", record.TagName);
        }
    }
}
