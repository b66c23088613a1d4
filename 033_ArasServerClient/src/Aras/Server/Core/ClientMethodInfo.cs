/*
 * Reads client methods, those whose method_type is JavaScript, from the Method table for caching:
 * one by id through ClientMethodInfo, or all of them in name order through ClientMethodsList. Both
 * share the Select column list and Read, so the columns queried are exactly the ones Read takes
 * from the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>A method that runs in the client (method_type JavaScript), cached by its id.</summary>
    [Serializable]
    public class ClientMethodInfo : ICacheable
    {
        internal const string Select = "SELECT [id], [name], [method_type], [method_code] FROM ";

        public string Id { get; set; }

        public string Name { get; set; }

        public string MethodType { get; set; }

        public string MethodCode { get; set; }

        public static ArrayList GetKey(string id) => new ArrayList(2) { "ClientMethodInfo", id };

        /// <summary>
        /// The region names only the item type; the entry for each id is tied to its own id through
        /// GetGuidsItemDependsOn.
        /// </summary>
        public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Method"]);

        /// <summary>Null when no client method has the id.</summary>
        public static ClientMethodInfo GetInstance(string id, IInnovatorDatabase database)
        {
            using var rs = database.ExecuteSelectCommand(Select + database.GetTableName("Method") + " WHERE [id]=@id AND [method_type]=@type",
                new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, id }, { "@type", InnovatorDataType.String, "JavaScript" } });
            // A method that exists but is not JavaScript also gives null, and only the first row
            // read is used.
            return rs.Eof ? null : Read(rs);
        }

        /// <summary>
        /// Reads the current row only; the caller moves the result set.
        /// </summary>
        internal static ClientMethodInfo Read(InnovatorDataSet rs) => new ClientMethodInfo
        {
            Id = rs.GetValue<string>("id"),
            Name = rs.GetValue<string>("name"),
            MethodType = rs.GetValue<string>("method_type"),
            MethodCode = rs.GetValue<string>("method_code"),
        };

        public string[] GetGuidsItemDependsOn() => [Id];
    }

    /// <summary>Every client method, cached under one key.</summary>
    [Serializable]
    public class ClientMethodsList : ICacheable
    {
        public List<ClientMethodInfo> ClientMethods { get; } = new List<ClientMethodInfo>();

        public static ArrayList GetKey() => new ArrayList(1) { "ClientMethodsList" };

        /// <summary>
        /// The region carries the name "ClientMethodsList", the same value this entry lists in
        /// GetGuidsItemDependsOn.
        /// </summary>
        public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Method"], "ClientMethodsList");

        public static ClientMethodsList GetInstance(IInnovatorDatabase database)
        {
            var list = new ClientMethodsList();
            using var rs = database.ExecuteSelectCommand(ClientMethodInfo.Select + database.GetTableName("Method") + " WHERE [method_type]=@type ORDER BY [name]",
                new InnovatorDBCommandParameterCollection { { "@type", InnovatorDataType.String, "JavaScript" } });
            for (; !rs.Eof; rs.MoveNext())
            {
                list.ClientMethods.Add(ClientMethodInfo.Read(rs));
            }

            return list;
        }

        public string[] GetGuidsItemDependsOn() => ["ClientMethodsList"];
    }
}
