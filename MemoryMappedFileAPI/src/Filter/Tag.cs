/*
 * One numbered tag of a host section: an optional name plus its collected regular-expression
 * strings.
 */
using System.Collections.Generic;

namespace MemoryMappedFileAPI.Filter
{
    public class Tag
    {
        public string TagName { get; set; }
        public List<string> RegExp { get; }

        public Tag(List<string> regExp)
        {
            RegExp = regExp;
        }
    }
}
