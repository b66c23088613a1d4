using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core.GraphNavigation;

namespace Aras.Server.GraphNavigation.Builders
{
    /// <summary>
    /// The behaviour of the gn_DefaultNodeKeyBuilder method, used when a node or connector type
    /// names no key builder: each item adds its id under its query alias, or under its type when
    /// it has no alias.
    /// </summary>
    public class DefaultNodeKeyBuilder : KeyGetterBase
    {
        public override IDictionary<string, string> GetKey(IList<Item> items)
        {
            var result = new Dictionary<string, string>();
            foreach (var item in items)
            {
                var alias = item.getAttribute("alias");
                result[string.IsNullOrEmpty(alias) ? item.getType() : alias] = item.getID();
            }

            return result;
        }
    }
}
