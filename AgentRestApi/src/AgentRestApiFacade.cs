/*
 * Public entry point that hands config reads and report writes to an internal Configurator and
 * ReportWriter, which each facade creates for itself and keeps for its lifetime.
 */
using Newtonsoft.Json.Linq;
using AgentRestApi.Interfaces;
using AgentRestApi.Configuration;
using AgentRestApi.Report;

namespace AgentRestApi
{
    public class AgentRestApiFacade : IConfigurator, IReportWriter
    {
        private IConfigurator Configurator = new Configurator();
        private IReportWriter ReportWriter = new ReportWriter();
        
        public JObject ReadConfigAsJson(int prevConfigId)
        {
            return Configurator.ReadConfigAsJson(prevConfigId);
        }

        public void WriteReport(ReportContent reportContent)
        {
            ReportWriter.WriteReport(reportContent);
        }
    }
}
