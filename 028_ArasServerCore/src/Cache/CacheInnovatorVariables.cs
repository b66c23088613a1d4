using System;
using System.Collections;
using System.Collections.Generic;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>The database's Variable items by name, read once and kept until one changes.</summary>
    [CacheDependency(CacheSegmentType.Item, typeof(VariablesInfo), nameof(VariablesInfo.GetItemTypeDependencies))]
    internal class CacheInnovatorVariables : ICacheInnovatorVariables, IInnovatorVariables
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheInnovatorVariables(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        /// <summary>Only the current database's variables are read: another databaseId finds none.</summary>
        public VarInfo GetVarInfo(string name, string databaseId)
        {
            if (databaseId != null && !string.Equals(databaseId, _database.Id, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var variables = _cache.CacheDriver(VariablesInfo.GetKey(), key => VariablesInfo.GetInstance(_database.InnDatabase));
            return name != null && variables.ByName.TryGetValue(name, out var variable) ? variable : null;
        }

        public string GetVariableValue(string name) => GetVarInfo(name, null)?.Value;

        public string GetVariableValue(string name, string defaultValue) => GetVariableValue(name, null, defaultValue, out _);

        public string GetVariableValue(string name, string databaseId, string defaultValue, out bool found)
        {
            var variable = GetVarInfo(name, databaseId);
            found = variable != null;
            return variable?.Value ?? defaultValue;
        }
    }

    [Serializable]
    internal class VariablesInfo : ICacheable
    {
        private const string VariablesCacheId = "2C4E6A8B0D1F3A5C7E9B1D3F5A7C9E2B";

        private readonly List<string> _ids = new List<string>();

        public Dictionary<string, VarInfo> ByName { get; } = new Dictionary<string, VarInfo>(StringComparer.OrdinalIgnoreCase);

        public string[] GetGuidsItemDependsOn() => _ids.ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new[] { "Variable" }, VariablesCacheId);

        internal static ArrayList GetKey() => new ArrayList { "GetVariablesFromCache", VariablesCacheId };

        internal static VariablesInfo GetInstance(InnovatorDatabase database)
        {
            var info = new VariablesInfo();
            using var rows = database.ExecuteSelectCommand("SELECT [ID],[NAME],[VALUE] FROM " + database.GetTableName("Variable")
                + database.GetIsolationLevelSqlHintsForCacheQueries(true));
            foreach (var row in rows.Enumerate())
            {
                info._ids.Add(row.GetValue<string>("ID"));
                string name = row.GetValue<string>("NAME");
                info.ByName[name] = new VarInfo { Name = name, Value = row.GetValue<string>("VALUE") };
            }

            return info;
        }
    }
}
