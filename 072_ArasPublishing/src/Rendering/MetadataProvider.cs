/*
 * Fetches List items with their value relationships from the server and caches them for the life
 * of the provider instance. getLists requests only the ids not yet cached, all in one AML request,
 * and returns items in the order of the ids asked for. getList and getListValueLabel build on it
 * to turn a stored value into its label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Text;
using Aras.IOM;
using System.Linq;

namespace Aras.Publishing.Rendering
{
    class MetadataProvider
    {
        protected Innovator innovator;
        /// <summary>
        /// Keyed by a type name, with each sub-table keyed by item id. Lists fetched with either
        /// type argument share the "List" sub-table, so the first request decides which
        /// relationships a cached item carries.
        /// </summary>
        protected Hashtable cache = new Hashtable();

        public MetadataProvider(Innovator innovator)
        {
            this.innovator = innovator;
        }

        private Hashtable getCache(string type)
        {
            if (!cache.ContainsKey(type))
            {
                Hashtable subCache = new Hashtable();
                cache[type] = subCache;
            }
            return (Hashtable)cache[type];
        }

        public Item getList(string id, string type = "list")
        {
            // Returns null when the id is not found; getListValueLabel then falls back to the raw
            // value.
            return getLists(new string[] { id }, type).FirstOrDefault() as Item;
        }

        public string getListValueLabel(string id, string value, string type = "list")
        {
            var list = getList(id, type);
            if (list == null)
                return value;
            // Filter lists keep their entries under Filter Value relationships and plain lists
            // under Value, matching the relationship requested in BuildListRequest.
            var filtered = list.getRelationships(String.Equals(type, "filter list", StringComparison.OrdinalIgnoreCase) ? "Filter Value" : "Value");
            int j = filtered.getItemCount();

            // Returns the label of the first entry whose value matches exactly and
            // case-sensitively. For value "2" and an entry with value "2" and label "Medium" the
            // result is "Medium"; when nothing matches, "2" comes back unchanged.
            for (int i = 0; i < j; i++)
            {
                var valItem = filtered.getItemByIndex(i);
                if (string.Equals(value, valItem.getProperty("value"), StringComparison.Ordinal))
                    return valItem.getProperty("label");
            }

            return value;
        }

        public Item[] getLists(string[] ids, string type = "list")
        {
            Hashtable listCache = getCache("List");
            List<string> missedListIDList = new List<string>();

            foreach (string id in ids)
            {
                if (!listCache.ContainsKey(id))
                {
                    missedListIDList.Add(id);
                }
            }

            // A fully cached request makes no server call.
            if (missedListIDList.Count > 0)
            {
                // Missing ids are joined by commas into a single idlist, so ids "a" and "b" become
                // idlist='a,b' in one query.
                string aml = BuildListRequest(String.Join(",", missedListIDList), type);
                Item result = innovator.applyAML(aml);
                int cnt = result.getItemCount();
                for (int i = 0; i < cnt; i++)
                {
                    Item listItem = result.getItemByIndex(i);
                    listCache.Add(listItem.getID(), listItem);
                }
            }

            // Ids the server did not return map to null, in their original positions.
            return ids.Select(id => (Item)listCache[id]).ToArray();
        }

        private static string BuildListRequest(string id, string type = "list")
        {
            StringBuilder request = new StringBuilder();
            string relationshipsType = String.Equals(type, "filter list", StringComparison.OrdinalIgnoreCase) ? "Filter Value" : "Value";
            // SecurityElement.Escape keeps quotes and angle brackets in the id list from breaking
            // the AML attribute.
            request.Append("<AML><Item type='List' idlist='" + SecurityElement.Escape(id) + "' action='get' select='name'><Relationships>");
            // The select clause limits the returned fields to those the label lookup and callers
            // read.
            request.Append("<Item type='" + relationshipsType + "' action='get' select='value,label,sort_order,inactive' />");
            request.Append("</Relationships></Item></AML>");
            return request.ToString();
        }
    }
}
