/*
 * Pairs a config id with the site filters parsed for it; Configurator turns it into JSON whose
 * fields follow these public properties.
 */
using System.Collections.Generic;

namespace AgentRestApi.Configuration

{
    public class ExtensionConfig
    {
        public ExtensionConfig(int configID, List<ConfigFilter> sitesToMonitor)
        {
            ConfigID = configID;
            SitesToMonitor = sitesToMonitor;
        }

        public int ConfigID { get; }
        public List<ConfigFilter> SitesToMonitor { get; }

        public void AddSiteToMonitor(ConfigFilter filter)
        {
            SitesToMonitor.Add(filter);
        }
    }
}
