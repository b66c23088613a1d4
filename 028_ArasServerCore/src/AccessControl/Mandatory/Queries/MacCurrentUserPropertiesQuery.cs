/*
 * Builds one SELECT over the User table that returns the id plus every requested property column,
 * then maps each row to a dictionary of converted values. The outer dictionary is keyed by user
 * id, and each inner dictionary by property name.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Reads the requested properties of every user, each value converted to the type given for its
/// property; keyed by user id.
/// </summary>
internal sealed class MacCurrentUserPropertiesQuery : IQuery<MacCurrentUserPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
{
    /// <summary>
    /// The id column is aliased so that a requested property named ID does not collide with it.
    /// </summary>
    private const string EscapedIdAliasName = "$ID";

    private readonly IDatabase _database;

    public MacCurrentUserPropertiesQuery(IDatabase database)
    {
        _database = database;
    }

    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> Ask(MacCurrentUserPropertiesQueryContext context)
    {
        var properties = context.CurrentUserProperties;
        // Each property name is quoted and prefixed with a comma; for properties "a" and "b" the
        // select list becomes the aliased id, then quoted a, then quoted b.
        var columns = properties.Keys.Select(name => ", " + _database.InnDatabase.QuoteName(name));
        var sql = $"SELECT [ID] AS [{EscapedIdAliasName}]{string.Concat(columns)} FROM {_database.InnDatabase.GetTableName("User")}";

        // ToDictionary throws on a duplicate user id. Each value is converted by GetValueOfType to
        // the type mapped for its property.
        return _database.InnDatabase.ExecuteSelectCommand(sql).Enumerate()
            .ToDictionary(
                user => user.GetValue<string>(EscapedIdAliasName),
                user => (IReadOnlyDictionary<string, object>)properties.ToDictionary(p => p.Key, p => user.GetValueOfType(p.Key, p.Value)));
    }
}
