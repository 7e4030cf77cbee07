/*
 * Fetches a config id from a local HTTP service and, only when it differs from the caller's last
 * id, fetches the config text, parses it into an ExtensionConfig and returns it as JSON.
 * ReadConfigAsJson drives the path through ReadConfigId, ReadConfigContent and ParseConfigContent,
 * blocking on each async call through Result. The caller gets one of three shapes: null when the
 * id is unchanged, an object with only an "error" key when a step throws, or the serialized
 * config.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using AgentRestApi.Interfaces;
using System.IO;

namespace AgentRestApi.Configuration
{
    internal class Configurator : IConfigurator
    {
        private HttpClient HttpClient = new HttpClient();
        public JObject ReadConfigAsJson(int prevConfigId)
        {
            JObject configAsJson = new JObject();
            try
            {
                // A failed id request returns an "Error: ..." string instead of throwing, so
                // int.Parse throws FormatException here and the catch below records it; a
                // non-numeric body ends the same way.
                int configId = int.Parse(ReadConfigId().Result);

                // Content is fetched and parsed only on a change, e.g. prevConfigId 3 against a
                // service id of 4.
                if (configId != prevConfigId)
                {
                    string configContent = ReadConfigContent().Result;
                    ExtensionConfig config = ParseConfigContent(configId, configContent);
                    configAsJson = JObject.FromObject(config);
                }
                else
                {
                    // null, not an empty object, tells the caller nothing changed.
                    configAsJson = null;
                }
            }
            catch (Exception e)
            {
                // configAsJson is still the empty object here, because every step that can throw
                // runs before it is reassigned, so the result carries just this key.
                configAsJson.Add("error", e.ToString());
            }
            return configAsJson;
        }

        private async Task<string> ReadConfigContent()
        {
            var uri = new Uri("http://localhost:4007/wbm/config");
            // A failure is passed on, so the caller reports an error and not a config with no sites.
            var response = await HttpClient.GetAsync(uri);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }


        private async Task<string> ReadConfigId()
        {
            var uri = new Uri("http://localhost:4007/wbm/id");
            try
            {
                var response = await HttpClient.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return "Error: " + ex.HResult.ToString("X") + " Message: " + ex.Message;
            }
        }

        private void WriteFile(string line)
        {
            string[] lines = { line };
            File.AppendAllLines(@"C:\Users\Public\pglogs\test.txt", lines);
        }

        /// <summary>
        /// Reads lines of the form "x.y.name.key = value". Consecutive lines that share the third
        /// dot-separated segment become one ConfigFilter. Lines without that segment are skipped.
        /// A parse failure is passed on, so the caller reports an error and keeps its previous id
        /// rather than taking a config with no sites as current.
        /// </summary>
        public ExtensionConfig ParseConfigContent(int configId, string configContent)
        {
            var sitesToMonitor = new List<ConfigFilter>();
            var stringsPerLine = configContent.Split('\n');

            for (int i = 0; i < stringsPerLine.Length; i++)
            {
                // Captures the third dot-separated segment, e.g. "a.b.site1.host = web:80" gives
                // "site1"; a line with no dot after that segment gives "".
                string configFilterName = Regex.Match(stringsPerLine[i], @"[^.]*\.[^.]*\.([^.]*)\.").Groups[1].Value;

                if (configFilterName != "")
                {
                    sitesToMonitor.Add(new ConfigFilter(configFilterName, new List<string>(), new List<Tag>()));

                    // The scan starts at i itself, so the line that named the filter is read for
                    // settings too. It stops at the first differently named line, and a name that
                    // reappears later starts a second filter.
                    int j = i;
                    while (j < stringsPerLine.Length)
                    {
                        string currentName = Regex.Match(stringsPerLine[j], @"[^.]*\.[^.]*\.([^.]*)\.").Groups[1].Value;
                        if (configFilterName != currentName)
                        {
                            break;
                        }

                        // Digits after TAG pick the tag, e.g. "a.b.site1.tag2.regexp = x" gives 2;
                        // lines without them keep 0.
                        string tagMatch = Regex.Match(stringsPerLine[j].ToUpper(), @"TAG([0-9]*)").Groups[1].Value;
                        var tagId = 0;
                        if (tagMatch != "")
                        {
                            tagId = int.Parse(tagMatch);
                        }

                        // The checks below are independent, so one line can feed several of them.
                        // The host is the text after "= " up to the first colon, so "= web:80"
                        // stores "web".
                        if (stringsPerLine[j].ToUpper().Contains("HOST"))
                        {
                            string host = Regex.Match(stringsPerLine[j], @"= ([^:]*)").Groups[1].Value;
                            sitesToMonitor[sitesToMonitor.Count - 1].AddHost(host);
                        }

                        // A Tag is appended for an id line, or when a line names a tag number
                        // above the current count, e.g. a tag2 line while one tag exists.
                        if (stringsPerLine[j].ToUpper().Contains(".ID =") || sitesToMonitor[sitesToMonitor.Count - 1].Tags.Count < tagId)
                        {
                            string tagName = Regex.Match(stringsPerLine[j], @"= ([\w\W]*)").Groups[1].Value;
                            sitesToMonitor[sitesToMonitor.Count - 1].Tags.Add(new Tag(new List<string>()));
                            // This assumes tag numbers arrive in order starting at 1. Any
                            // exception from this indexing is passed on to the caller.
                            sitesToMonitor[sitesToMonitor.Count - 1].Tags[tagId - 1].TagName = tagName;
                        }
                        
                        if (stringsPerLine[j].ToUpper().Contains("REGEXP"))
                        {
                            string regExp = "";
                            if (stringsPerLine[j].ToUpper().Contains("URL"))
                            {
                                // The first group is greedy, so only the text after the last comma
                                // is kept: "= a,b,c" gives "c".
                                regExp = Regex.Match(stringsPerLine[j], @"= [\w\W]*,([\w\W]*)").Groups[1].Value;
                            }
                            else
                            {
                                regExp = Regex.Match(stringsPerLine[j], @"= ([\w\W]*)").Groups[1].Value;
                            }
                            sitesToMonitor[sitesToMonitor.Count - 1].Tags[tagId - 1].RegExp.Add(regExp);
                        }

                        // Initial-timeout lines are left to the next check, so each value lands in
                        // its own property.
                        if (stringsPerLine[j].ToUpper().Contains("TIMEOUT") && !stringsPerLine[j].ToUpper().Contains("INITIALTIMEOUT"))
                        {
                            var timeout = int.Parse(Regex.Match(stringsPerLine[j], @"= ([\d]*)").Groups[1].Value);
                            sitesToMonitor[sitesToMonitor.Count - 1].Timeout = timeout;
                        }

                        if (stringsPerLine[j].ToUpper().Contains("INITIALTIMEOUT"))
                        {
                            var initialTimeout = int.Parse(Regex.Match(stringsPerLine[j], @"= ([\d]*)").Groups[1].Value);
                            sitesToMonitor[sitesToMonitor.Count - 1].InitialTimeout = initialTimeout;
                        }
                        j++;
                    }
                    i = j - 1; // decrement i so that the outer loop wouldn't skip this line.
                }
            }
            return new ExtensionConfig(configId, sitesToMonitor);
        }
    }
}
