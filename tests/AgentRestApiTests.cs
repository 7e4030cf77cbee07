/*
 * Runs the REST facade against the AgentRestServer stub on port 4007. Each test that needs an
 * agent writes a config text to a temporary file and starts the stub, and Dispose stops it so the
 * port is free again. The tests cover reading a config as JSON, the null answer for an unchanged
 * id, error objects when the agent is absent or the config is bad, and sending reports, including
 * retrying until an agent comes up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using AgentRestApi;
using AgentRestApi.Report;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These tests use port 4007, so they stay in one class and never run in parallel.
    /// </summary>
    public class AgentRestApiTests : IDisposable
    {
        /// <summary>
        /// Two sites in the agent's "key = value" form. The tests expect sites and tags in file
        /// order, the port dropped from host, and the url.regexp entry adding "/checkout/done"
        /// after the tag's own regexp.
        /// </summary>
        private const string TwoSites =
            "wbm.sites.shop.host = shop.example.com:443\n" +
            "wbm.sites.shop.tag1.id = Checkout\n" +
            "wbm.sites.shop.tag1.regexp = /checkout\n" +
            "wbm.sites.shop.tag1.url.regexp = https,x,/checkout/done\n" +
            "wbm.sites.shop.timeout = 30\n" +
            "wbm.sites.shop.initialtimeout = 60\n" +
            "wbm.sites.news.host = news.example.com:80\n" +
            "wbm.sites.news.tag1.id = Front\n" +
            "wbm.sites.news.tag2.id = Article\n" +
            "wbm.sites.news.tag2.regexp = /article\n";

        /// <summary>
        /// Collects each report line the stub prints, so tests can check what reached the agent.
        /// </summary>
        private readonly StringWriter AgentOutput = new StringWriter();
        private AgentRestServer Agent;

        private void StartAgent(string configText)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, configText);
            Agent = new AgentRestServer(path, AgentOutput);
            Agent.Start();
        }

        public void Dispose()
        {
            // Null-conditional because tests without a running stub leave Agent unset.
            Agent?.Stop();
        }

        [Fact]
        public void ReadConfigAsJsonReportsAnErrorWhenTheAgentDoesNotAnswer()
        {
            // No stub runs in this test, so the request fails and the facade returns an object
            // with an error field rather than throwing.
            var json = new AgentRestApiFacade().ReadConfigAsJson(0);

            Assert.NotNull(json["error"]);
        }

        [Fact]
        public void ReadConfigAsJsonParsesEverySite()
        {
            StartAgent(TwoSites);
            var json = new AgentRestApiFacade().ReadConfigAsJson(0);

            // The stub's first id answer raises its counter from 0 to 1, so previous id 0 gets
            // config 1.
            Assert.Equal(1, (int)json["ConfigID"]);
            var shop = json["SitesToMonitor"][0];
            Assert.Equal("shop", (string)shop["FilterName"]);
            Assert.Equal(new[] { "shop.example.com" }, shop["URL"].ToObject<string[]>());
            Assert.Equal("Checkout", (string)shop["Tags"][0]["TagName"]);
            Assert.Equal(new[] { "/checkout", "/checkout/done" }, shop["Tags"][0]["RegExp"].ToObject<string[]>());
            Assert.Equal(30, (int)shop["Timeout"]);
            Assert.Equal(60, (int)shop["InitialTimeout"]);
            var news = json["SitesToMonitor"][1];
            Assert.Equal("news", (string)news["FilterName"]);
            Assert.Equal(new[] { "Front", "Article" }, new[] { (string)news["Tags"][0]["TagName"], (string)news["Tags"][1]["TagName"] });
            Assert.Equal(new[] { "/article" }, news["Tags"][1]["RegExp"].ToObject<string[]>());
            Assert.Equal(2, json["SitesToMonitor"].Count());
        }

        [Fact]
        public void ReadConfigAsJsonReturnsNullWhenTheIdIsUnchanged()
        {
            StartAgent(TwoSites);
            // The stub's first id is 1, equal to the given previous id, so the facade returns
            // null.
            Assert.Null(new AgentRestApiFacade().ReadConfigAsJson(1));
        }

        [Fact]
        public void TagsOutOfOrderGiveAnErrorAndNoId()
        {
            // A tag2 with no tag1 is refused: the result carries an error and no ConfigID.
            StartAgent("wbm.sites.shop.host = shop.example.com:443\nwbm.sites.shop.tag2.id = Checkout\n");
            var json = new AgentRestApiFacade().ReadConfigAsJson(0);

            Assert.NotNull(json["error"]);
            Assert.Null(json["ConfigID"]);
        }

        [Fact]
        public void AFailedConfigRequestGivesAnErrorAndNoId()
        {
            // An agent that answers the id but not the config.
            var listener = new HttpListener();
            // Only /wbm/id is served, once, answering 2; since that differs from the given 1, the
            // facade requests the config, which this listener does not answer.
            listener.Prefixes.Add("http://localhost:4007/wbm/id/");
            listener.Start();
            Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("2"), 0, 1);
                context.Response.Close();
            });
            try
            {
                var json = new AgentRestApiFacade().ReadConfigAsJson(1);

                Assert.NotNull(json["error"]);
                Assert.Null(json["ConfigID"]);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void WriteReportSendsTheReportToTheAgent()
        {
            StartAgent(TwoSites);
            new AgentRestApiFacade().WriteReport(new ReportContent("shop.example", 250, "Check out", 1700000000, "Firefox 120"));

            Assert.Equal("report: filtername=shop_example tag=Check out timestamp=1700000000 responsetime=250 browser=Firefox 120",
                AgentOutput.ToString().Trim());
        }

        [Fact]
        public async Task WriteReportRetriesUntilTheAgentAnswers()
        {
            var report = new ReportContent("shop", 100, "Checkout", 1700000000, "Firefox");
            var sending = Task.Run(() => new AgentRestApiFacade().WriteReport(report));
            // Sending starts while nothing listens; the stub comes up 1.5 s later, and the send
            // must finish within 10 s after that.
            await Task.Delay(1500);
            StartAgent(TwoSites);
            Assert.Same(sending, await Task.WhenAny(sending, Task.Delay(10000)));
            Assert.StartsWith("report: filtername=shop tag=Checkout", AgentOutput.ToString());
        }
    }
}
