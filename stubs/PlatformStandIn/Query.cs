// Part of the platform stand-in (see Program.cs): the model query, for the forms the driver's
// examples send: one node pattern, optionally one outgoing relationship to a second node, an
// optional where clause and the one variable returned.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace PlatformStandIn
{
    public class Query
    {
        private const string LABEL = @"(?:`[^`]+`|\w+)";
        private const string NODE = @"\(\s*(?<var{0}>\w+)\s*(?<labels{0}>(?::\s*" + LABEL + @"\s*)*)(?:\{{\s*(?<key{0}>\w+)\s*:\s*[""'](?<value{0}>[^""']*)[""']\s*\}}\s*)?\)";
        private static readonly Regex PATTERN = new Regex(@"^\s*match\s+" + string.Format(NODE, 1)
            + @"(?:\s*-\[\s*(?<rel>\w*)\s*(?<types>(?::?\s*" + LABEL + @"\s*\|?\s*)*)\]->\s*" + string.Format(NODE, 2) + ")?"
            + @"(?:\s+where\s+(?<where>.+?))?\s+return\s+(?<return>\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex CONTAINS = new Regex(@"^(?<var>\w+)\.(?<field>\w+)\s+contains\s+'(?<text>[^']*)'$", RegexOptions.IgnoreCase);
        private static readonly Regex HAS_LABEL = new Regex(@"^(?<var>\w+):(?<label>" + LABEL + ")$");

        private static List<string> Labels(string text)
        {
            return Regex.Matches(text, LABEL).Select(m => m.Value.Trim('`')).ToList();
        }

        private static string Field(JObject item, string name)
        {
            return item[name] != null ? (string)item[name] : Platform.Property(item, name);
        }

        private static bool HasLabels(JObject node, IEnumerable<string> labels)
        {
            return labels.All(l => l == "instance" || l == (string)node["type"]);
        }

        private static IEnumerable<JObject> Matching(Match match, int index, IEnumerable<JObject> nodes)
        {
            List<string> labels = Labels(match.Groups["labels" + index].Value);
            Group key = match.Groups["key" + index];
            return nodes.Where(n => HasLabels(n, labels) && (!key.Success || Field(n, key.Value) == match.Groups["value" + index].Value));
        }

        /// <summary>
        /// The model {node, edge} that the returned variable binds to, or null for a query out of
        /// the forms understood.
        /// </summary>
        public static JObject Run(string query, List<JObject> nodes, List<JObject> edges)
        {
            Match match = PATTERN.Match(query ?? "");
            if (!match.Success)
                return null;
            List<Dictionary<string, JObject>> bindings = Matching(match, 1, nodes).Select(n => new Dictionary<string, JObject> { [match.Groups["var1"].Value] = n }).ToList();
            if (match.Groups["var2"].Success)
            {
                List<string> types = Labels(match.Groups["types"].Value);
                List<JObject> targets = Matching(match, 2, nodes).ToList();
                bindings = bindings.SelectMany(b => edges
                    .Where(e => (string)e["source"] == (string)b[match.Groups["var1"].Value]["id"] && (types.Count == 0 || types.Contains((string)e["type"])))
                    .SelectMany(e => targets.Where(t => (string)t["id"] == (string)e["target"])
                        .Select(t => new Dictionary<string, JObject>(b) { [match.Groups["rel"].Value] = e, [match.Groups["var2"].Value] = t }))).ToList();
            }
            if (match.Groups["where"].Success)
            {
                string where = match.Groups["where"].Value.Trim();
                Match contains = CONTAINS.Match(where);
                List<Match> alternatives = Regex.Split(where, @"\s+or\s+", RegexOptions.IgnoreCase).Select(a => HAS_LABEL.Match(a.Trim())).ToList();
                if (contains.Success)
                    bindings = bindings.Where(b => b.ContainsKey(contains.Groups["var"].Value) && (Field(b[contains.Groups["var"].Value], contains.Groups["field"].Value) ?? "").Contains(contains.Groups["text"].Value)).ToList();
                else if (alternatives.All(a => a.Success))
                    bindings = bindings.Where(b => alternatives.Any(a => b.ContainsKey(a.Groups["var"].Value) && HasLabels(b[a.Groups["var"].Value], new[] { a.Groups["label"].Value.Trim('`') }))).ToList();
                else
                    return null;
            }
            string returned = match.Groups["return"].Value;
            if (bindings.Count > 0 && !bindings[0].ContainsKey(returned))
                return null;
            List<JObject> found = bindings.Select(b => b[returned]).Distinct().ToList();
            bool isEdge = returned == match.Groups["rel"].Value;
            return new JObject { ["node"] = new JArray(isEdge ? new List<JObject>() : found), ["edge"] = new JArray(isEdge ? found : new List<JObject>()) };
        }
    }
}
