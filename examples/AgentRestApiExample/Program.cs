/*
 * Fetches the agent's config as JSON through the REST facade, printing "unchanged" when it returns
 * null for the given previous id, then, given four more arguments, sends one report.
 */
using System;
using AgentRestApi;
using AgentRestApi.Report;

namespace AgentRestApiExample
{
    /// <summary>
    /// Usage: AgentRestApiExample prevConfigId [filter tag responseTimeMs browser]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var agent = new AgentRestApiFacade();
            var config = agent.ReadConfigAsJson(int.Parse(args[0]));
            Console.WriteLine(config == null ? "unchanged" : config.ToString());

            if (args.Length >= 5)
            {
                var timeStamp = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // ReportContent takes filter, response time from args[3], tag, the current Unix
                // time in seconds, then browser.
                agent.WriteReport(new ReportContent(args[1], ulong.Parse(args[3]), args[2], timeStamp, args[4]));
                Console.WriteLine("sent");
            }
        }
    }
}
