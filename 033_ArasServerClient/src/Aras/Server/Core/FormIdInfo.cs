/*
 * Looks up a form's id by its exact name in the Form table for a cache entry keyed by that name,
 * and ties the entry to the form id it found.
 */
using System;
using System.Collections;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>The id of a form, cached by the form's name.</summary>
    [Serializable]
    public class FormIdInfo : ICacheable
    {
        public string Id { get; set; }

        public static ArrayList GetKey(string name) => new ArrayList(2) { "FormIdInfo", name };

        public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Form"]);

        /// <summary>Null when no form has the name.</summary>
        public static FormIdInfo GetInstance(string name, IInnovatorDatabase database, IErrorLookup errorLookup)
        {
            using var rs = database.ExecuteSelectCommand("SELECT [id] FROM " + database.GetTableName("Form") + " WHERE [name]=@name",
                new InnovatorDBCommandParameterCollection { { "@name", InnovatorDataType.String, name } });
            // When several forms share the name, the first row read gives the id.
            return rs.Eof ? null : new FormIdInfo { Id = rs.GetValue<string>("id") };
        }

        public string[] GetGuidsItemDependsOn() => [Id];
    }
}
