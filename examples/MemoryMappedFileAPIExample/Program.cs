/*
 * Exercises the shared-memory API from the command line and must run where the agent's maps
 * already exist. It prints the config site by site with its tags, or "unchanged" when ReadConfig
 * returns null for the given previous id. It then writes one report record per filter-tag-time
 * triple, reads every record back and prints the pool header.
 */
using System;
using MemoryMappedFileAPI;

namespace MemoryMappedFileAPIExample
{
    /// <summary>
    /// Usage, under the agent's shared memory: MemoryMappedFileAPIExample prevConfigId [filter tag responseTime]...
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var agent = new MemoryMappedBinaryReaderWriter();
            var config = agent.ReadConfig(int.Parse(args[0]));
            if (config == null)
            {
                Console.WriteLine("unchanged");
            }
            else
            {
                Console.WriteLine("config " + config.ConfigID);
                foreach (var site in config.SitesToMonitor)
                {
                    Console.WriteLine("site {0}: URL {1}, timeout {2}", site.FilterName, site.URL, site.Timeout);
                    foreach (var tag in site.Tags)
                    {
                        Console.WriteLine("  tag {0}: {1}", tag.TagName, string.Join(" ", tag.RegExp));
                    }
                }
            }

            // Takes arguments in threes from index 1 and skips an incomplete last group; with five
            // arguments only args[1..3] are written and args[4] is ignored.
            for (int i = 1; i + 2 < args.Length; i += 3)
            {
                agent.WriteReportData(args[i], args[i + 1], ulong.Parse(args[i + 2]));
            }

            foreach (var record in agent.ReadReport())
            {
                Console.WriteLine("record {0} {1}: response time {2}, timestamp {3}, address {4}, port {5}",
                    record.FilterName, record.TagName, record.ServerResponseTime, record.TimeStamp, record.IpAdress, record.TcpPort);
            }
            var header = agent.ReadHeader();
            Console.WriteLine("header: pool size {0}, max count {1}, average item size {2}, item count {3}",
                header.TotalPoolSize, header.MaxCount, header.AvgItemSize, header.ItemCount);
        }
    }
}
