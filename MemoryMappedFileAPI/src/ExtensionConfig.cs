/*
 * Holds one parsed configuration: the config id and one ConfigFilter per host section.
 * AddSiteToMonitor appends to the very list passed to the constructor.
 */
using MemoryMappedFileAPI.Filter;
using System.Collections.Generic;

namespace MemoryMappedFileAPI
{
    public class ExtensionConfig
    {
        public int ConfigID { get; }
        public List<ConfigFilter> SitesToMonitor {get;}

        public ExtensionConfig(int configID, List<ConfigFilter> sitesToMonitor)
        {
            ConfigID = configID;
            SitesToMonitor = sitesToMonitor;
        }

        public void AddSiteToMonitor(ConfigFilter filter)
        {
            SitesToMonitor.Add(filter);
        }
    }
}
