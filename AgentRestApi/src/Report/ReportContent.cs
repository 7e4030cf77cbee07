/*
 * Immutable record of one measurement: the filter and tag it belongs to, the server response time,
 * a timestamp and the browser. ReportWriter puts each field into the query string it sends.
 */
namespace AgentRestApi.Report
{
    public class ReportContent
    {
        public ReportContent(string filterName, ulong serverResponseTime, string tagName, ulong timeStamp, string browser)
        {
            FilterName = filterName;
            ServerResponseTime = serverResponseTime;
            TagName = tagName;
            TimeStamp = timeStamp;
            Browser = browser;
        }

        public string FilterName { get; }
        public ulong ServerResponseTime { get; }
        public string TagName { get; }
        public ulong TimeStamp { get; }
        public string Browser { get; }
    }
}
