/*
 * Holds one monitored site as parsed from config text: its name, hosts, tags and two timeouts. The
 * lists passed in are kept as given, and AddHost and AddTag grow them in place.
 */
using System.Collections.Generic;

namespace AgentRestApi.Configuration
{
    public class ConfigFilter
    {
        public ConfigFilter(string filterName, List<string> url, List<Tag> tags)
        {
            FilterName = filterName;
            URL = url;
            Tags = tags;
        }

        public string FilterName { get; }
        public List<string> URL { get; }
        public List<Tag> Tags { get; }

        public int Timeout { get; set; }
        public int InitialTimeout { get; set; }

        public void AddHost(string host)
        {
            URL.Add(host);
        }

        public void AddTag(Tag tag)
        {
            Tags.Add(tag);
        }
    }
}
