using System;
using System.Collections.Generic;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The database's Variable items by name, read once a request: not through the server cache,
    /// whose keys take the session's language, which the DefaultLanguageCode variable gives.
    /// </summary>
    internal class CacheInnovatorVariables : ICacheInnovatorVariables, IInnovatorVariables
    {
        private readonly IDatabase _database;
        private Dictionary<string, VarInfo> _variables;

        public CacheInnovatorVariables(IDatabase database)
        {
            _database = database;
        }

        /// <summary>Only the current database's variables are read: another databaseId finds none.</summary>
        public VarInfo GetVarInfo(string name, string databaseId)
        {
            if (name == null || (databaseId != null && !string.Equals(databaseId, _database.Id, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            if (_variables == null)
            {
                var database = _database.InnDatabase;
                _variables = new Dictionary<string, VarInfo>(StringComparer.OrdinalIgnoreCase);
                using var rows = database.ExecuteSelectCommand("SELECT [NAME],[VALUE] FROM " + database.GetTableName("Variable"));
                foreach (var row in rows.Enumerate())
                {
                    string variable = row.GetValue<string>("NAME");
                    _variables[variable] = new VarInfo { Name = variable, Value = row.GetValue<string>("VALUE") };
                }
            }

            return _variables.TryGetValue(name, out var info) ? info : null;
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
}
