/*
 * Read-only record of one content file entry, built by ContentReader. Response time, timestamp and
 * IP are stored as 32-bit and the port as 16-bit, then widened here.
 */
namespace MemoryMappedFileAPI
{
    public class ReportContent
    {
        public string FilterName { get; }
        public ulong ServerResponseTime { get; }
        public string TagName { get; }
        public ulong TimeStamp { get; }
        public ulong IpAdress { get; }
        public int TcpPort { get; }

        public ReportContent(string filterName, ulong serverResponseTime, string tagName, ulong timeStamp, ulong ipAdress, int tcpPort)
        {
            FilterName = filterName;
            ServerResponseTime = serverResponseTime;
            TagName = tagName;
            TimeStamp = timeStamp;
            IpAdress = ipAdress;
            TcpPort = tcpPort;
        }
    }
}
