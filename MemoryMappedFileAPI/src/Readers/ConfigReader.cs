/*
 * Parses the config file into an ExtensionConfig. The file holds a 32-bit config id at byte 0 and
 * NUL-terminated text from byte 28. The text is split into non-empty lines, and each line
 * containing HOST opens a section. The TAGn and TIMEOUT lines that follow it fill one
 * ConfigFilter, up to the next HOST line. Null is returned, with nothing parsed, when the caller
 * already holds this id or a newer one.
 */
using MemoryMappedFileAPI.Filter;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text.RegularExpressions;
using System;

namespace MemoryMappedFileAPI.Readers
{
    class ConfigReader
    {
        private MemoryMappedViewAccessor ConfigFileView;

        private Util ReaderUtil = new Util();

        public ConfigReader(MemoryMappedViewAccessor configFileView)
        {
            ConfigFileView = configFileView;
        }

        public ExtensionConfig ReadConfig(int previousConfigId)
        {
            List<ConfigFilter> sitesToMonitor = new List<ConfigFilter>();

            int configId = ReadConfigId();

            // A previous id of 0 always forces a parse; with previous 5, a stored 5 returns null
            // and a stored 6 parses.
            if (previousConfigId==0 || previousConfigId < configId)
            {
                string[] lines = ReadConfigContent().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);


                for (int i = 0; i < lines.Length; i++)
                {

                    if (lines[i].ToUpper().Contains("HOST"))
                    {
                        // Example: for "a.b.site.host=example.com:80" the name is "site", the
                        // third dot-separated part, and the URL is "example.com", cut at the first
                        // colon.
                        string FilterName = Regex.Match(lines[i], @"[\w]*\.[\w]*\.([^.]*)\.").Groups[1].Value;
                        string URL = Regex.Match(lines[i], @"=([^:]*)").Groups[1].Value;

                        int NumberOfTag = 0;

                        List<Tag> tags = new List<Tag>();
                        int TimeOut = 0;
                        string TagName = "";

                        // ++i also advances the outer index, so the host line itself is not
                        // scanned again.
                        for (int j = ++i; j < lines.Length; j++)
                        {
                            // Only one digit after TAG is captured, so at most nine distinct tag
                            // numbers per section.
                            string TagDigit = Regex.Match(lines[j].ToUpper(), @"TAG([0-9]).").Groups[1].Value;

                            if (TagDigit != "")
                            {
                                NumberOfTag = int.Parse(TagDigit);

                                // Each new tag number adds a single Tag, so numbers are expected
                                // in order 1, 2, 3; tag n is stored at index n - 1.
                                if (tags.Count < NumberOfTag)
                                {
                                    tags.Add(new Tag(new List<string>()));
                                }

                                // ID is tested before REGEXP, so a line containing both is read as
                                // a name.
                                if (lines[j].ToUpper().Contains("ID"))
                                {
                                    TagName = Regex.Match(lines[j], @"=([\w\W]*)").Groups[1].Value;
                                    tags[NumberOfTag - 1].TagName = TagName;
                                }
                                else if (lines[j].ToUpper().Contains("REGEXP"))
                                {
                                    string Regexp = "";

                                    if (lines[j].ToUpper().Contains("WEB"))
                                    {
                                        // The greedy match keeps only the text after the last
                                        // comma following the '='.
                                        Regexp = Regex.Match(lines[j], @"=[\w\W]*,([\w\W]*)").Groups[1].Value;
                                    }
                                    else
                                    {
                                        Regexp = Regex.Match(lines[j], @"=([\w\W]*)").Groups[1].Value;
                                    }
                                    tags[NumberOfTag - 1].RegExp.Add(Regexp);
                                }
                                else
                                {
                                    Console.WriteLine(lines[j]);
                                }
                            }
                            else
                            {
                                // A TIMEOUT line with no digits after '=' makes int.Parse throw
                                // FormatException.
                                if (lines[j].ToUpper().Contains("TIMEOUT"))
                                {
                                    TimeOut = int.Parse(Regex.Match(lines[j], @"=([\d]*)").Groups[1].Value);
                                }
                                else
                                    if (lines[j].ToUpper().Contains("HOST"))
                                {
                                    // A new host line: go back to the beginning of the outer cycle
                                    i = j - 1;
                                    // Setting i to j - 1 lets the outer loop's increment land
                                    // exactly on the new host line.
                                    break;
                                }
                            }
                        }
                        // A section with no TIMEOUT line keeps timeout 0, and lines before the
                        // first HOST line are never used.
                        ConfigFilter filter = new ConfigFilter(URL, tags, FilterName, TimeOut);
                        sitesToMonitor.Add(filter);
                    }
                }
                return new ExtensionConfig(configId, sitesToMonitor);
            }

            return null;
        }
            private int ReadConfigId()
            {
                return ConfigFileView.ReadInt32(0);
            }

            private string ReadConfigContent()
            {
                return ReaderUtil.ReadString(ConfigFileView, 28);
            }
        }
    }
