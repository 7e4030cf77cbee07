/*
 * Sends a measurement report to a local HTTP service as a GET query, blocking until it is accepted
 * or twenty attempts fail. WriteReport loops over SendReport, which returns whether the service
 * answered 200.
 */
using AgentRestApi.Interfaces;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AgentRestApi.Report
{
    internal class ReportWriter : IReportWriter
    {
        private HttpClient HttpClient = new HttpClient();
        
        public void WriteReport(ReportContent reportContent)
        {
            // retries if we did not manage to post
            var success = false;
            var retryCount = 0;
            // The pause follows every attempt, success included, and grows by 500 ms each time:
            // 1000, 1500, 2000 ms, so twenty failures wait 115 seconds in total.
            var delay = 1000;

            while (success == false && retryCount < 20)
            {
                if (SendReport(reportContent).Result)
                {
                    success = true;
                }
                else
                {
                    retryCount++;
                }

                Task.Delay(delay).Wait();
                delay = delay + 500;
            }
        }

        private async Task<bool> SendReport(ReportContent reportContent)
        {
            // Dots become underscores after URL encoding, e.g. filter "site.a" is sent as
            // "site_a"; the browser value keeps its dots.
            string encodedFilter = WebUtility.UrlEncode(reportContent.FilterName).Replace(".", "_");
            string encodedTagName = WebUtility.UrlEncode(reportContent.TagName).Replace(".", "_");

            string queryParametersStr = 
                "filtername=" + encodedFilter +
                "&tag=" + encodedTagName + 
                string.Format("&timestamp={0}", reportContent.TimeStamp) +
                string.Format("&responsetime={0}", reportContent.ServerResponseTime) +
                "&browser=" + WebUtility.UrlEncode(reportContent.Browser);

            var uri = new Uri("http://localhost:4007/wbm/measure?" + queryParametersStr);
            var success = false;
            try
            {
                var response = await HttpClient.GetAsync(uri);
                // Any status other than 200, or an exception from the request, counts as a failure
                // and leads to another attempt.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    success = true;
                }
            }
            catch (Exception)
            {
            }
            return success;
        }
    }
}
