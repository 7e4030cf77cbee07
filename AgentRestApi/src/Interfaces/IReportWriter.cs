/*
 * Contract for delivering one measurement report to its destination.
 */
using AgentRestApi.Report;

namespace AgentRestApi.Interfaces
{
    internal interface IReportWriter
    {
        void WriteReport(ReportContent reportContent);
    }
}
