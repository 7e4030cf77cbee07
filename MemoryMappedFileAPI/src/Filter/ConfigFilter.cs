/*
 * Describes one monitored host section from the config text: its URL, filter name, timeout (0 when
 * no TIMEOUT line appears) and its tags.
 */
using System.Collections.Generic;

namespace MemoryMappedFileAPI.Filter
{
    public class ConfigFilter
    {
        public string URL { get; }
        public List<Tag> Tags { get; }
        public string FilterName { get; }
        public int Timeout { get; }

        public ConfigFilter(string url, List<Tag> tags, string filterName, int timeout)
        {
            URL = url;
            Tags = tags;
            FilterName = filterName;
            Timeout = timeout;
        }
    }
}
