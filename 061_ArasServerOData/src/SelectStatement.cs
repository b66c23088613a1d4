using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.OData
{
    /// <summary>
    /// The parsed $select list. Entries are split at top-level commas and trimmed; "*" selects all
    /// properties and "xp-*" all extended ones. An extended property may name what it wants in
    /// parentheses, e.g. "xp-color(value,@aras.defined_as,@aras.permission_id)".
    /// </summary>
    public class SelectStatement : ISelectStatement
    {
        public SelectStatement(string select)
        {
            RawContent = select;
            SelectProperties = SplitTopLevel(select ?? string.Empty)
                .Select(x => x.Trim()).Where(x => x.Length > 0)
                .Select(x => (ISelectPropertyInfo)new SelectPropertyInfo(x)).ToList();
        }

        public IList<ISelectPropertyInfo> SelectProperties { get; }

        public string RawContent { get; }

        public bool SelectAllProps => SelectProperties.Any(x => x.Name == "*");

        public bool SelectAllXProps => SelectProperties.Any(x => x.Name.Equals("xp-*", System.StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The AML select list: the given names as the item type spells them, "xp-*" widened to the
        /// type's extended properties; empty when "*" asks for everything.
        /// </summary>
        public string GetStringRepresentation(ICollection<string> availableProperties)
        {
            if (SelectAllProps)
            {
                return string.Empty;
            }
            var names = new List<string>();
            foreach (var property in SelectProperties)
            {
                if (property.Name.Equals("xp-*", System.StringComparison.OrdinalIgnoreCase))
                {
                    names.AddRange(availableProperties.Where(x => x.StartsWith("xp-", System.StringComparison.OrdinalIgnoreCase)));
                }
                else
                {
                    names.Add(GetPropertyNameWithCorrectCase(property.Name, availableProperties));
                }
            }
            return string.Join(",", names.Distinct(System.StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The name as the item type spells it when one matches ignoring case; else the name as given.
        /// </summary>
        public static string GetPropertyNameWithCorrectCase(string name, IEnumerable<string> propertiesNames)
        {
            return propertiesNames?.FirstOrDefault(x => string.Equals(x, name, System.StringComparison.OrdinalIgnoreCase)) ?? name;
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }

        private class SelectPropertyInfo : ISelectPropertyInfo
        {
            public SelectPropertyInfo(string entry)
            {
                var open = entry.IndexOf('(');
                if (open < 0)
                {
                    Name = entry;
                    NeedGetValue = true;
                    return;
                }
                Name = entry.Substring(0, open).Trim();
                var parts = entry.Substring(open + 1).TrimEnd(')').Split(',').Select(x => x.Trim()).ToList();
                NeedGetValue = parts.Contains("value") || parts.Contains("$value");
                NeedGetDefinedAs = parts.Contains("@aras.defined_as");
                NeedGetPermissionId = parts.Contains("@aras.permission_id");
            }

            public string Name { get; }

            public bool IsXProperty => Name.StartsWith("xp-", System.StringComparison.OrdinalIgnoreCase);

            public bool NeedGetValue { get; }

            public bool NeedGetDefinedAs { get; }

            public bool NeedGetPermissionId { get; }
        }
    }
}
