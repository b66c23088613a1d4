/*
 * Tracks cached ActiveUser rows so the cache can drop them. Each entry depends on its own id and
 * on the ActiveUser item type id. GetInvalidIds checks a batch of cached entries in one query and
 * returns those whose rows no longer exist.
 */
using System;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>A cached ActiveUser row; it depends on its own id and on the ActiveUser item type.</summary>
    [Serializable]
    internal class ActiveUserInfo : ICacheable
    {
        internal const string ActiveUserItemTypeId = "7FDF2CA0037F42B88DCA349C173C42C4";

        public string Id { get; set; }

        public string[] GetGuidsItemDependsOn() => [Id, ActiveUserItemTypeId];

        /// <summary>The ids of the cached entries whose ActiveUser row is gone.</summary>
        public static string[] GetInvalidIds(ActiveUserInfo[] cached, IInnovatorDatabase database)
        {
            // An empty batch returns at once, which also avoids building an empty IN () list,
            // which is invalid SQL.
            if (cached.Length == 0)
            {
                return [];
            }

            var parameters = new InnovatorDBCommandParameterCollection();
            // Each id gets its own parameter, @id0, @id1 and so on, so none is inlined into the
            // SQL.
            for (var i = 0; i < cached.Length; i++)
            {
                parameters.Add("@id" + i, InnovatorDataType.Id, cached[i].Id);
            }

            var valid = new System.Collections.Generic.HashSet<string>();
            using (var rs = database.ExecuteSelectCommand("SELECT [id] FROM " + database.GetTableName("ActiveUser") +
                " WHERE [id] IN (" + string.Join(",", parameters.Select(p => p.Name)) + ")", parameters))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    valid.Add(rs.GetValue<string>("id"));
                }
            }

            // An id not returned by the query is invalid; input order is kept, and a repeated id
            // appears once per occurrence.
            return cached.Select(info => info.Id).Where(id => !valid.Contains(id)).ToArray();
        }
    }
}
