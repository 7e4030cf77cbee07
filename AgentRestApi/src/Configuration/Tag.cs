/*
 * One tag of a site: its name and the regular-expression strings the parser gathered for it, in
 * line order.
 */
using System.Collections.Generic;

namespace AgentRestApi.Configuration
{
    public class Tag
    {
        public Tag(List<string> regExp)
        {
            RegExp = regExp;
        }

        public string TagName { get; set; }
        public List<string> RegExp { get; }

        public void AddRegExp(string regExp)
        {
            RegExp.Add(regExp);
        }
    }
}
