using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Runs the user visibility rule SQL for the items and gives, for each item it finds, the source
/// identities of the active rules that let them be seen; items no rule reaches are absent.
/// </summary>
internal sealed class SqlHasUserVisibilityPolicyAccessQuery : IQuery<HasUserVisibilityPolicyAccessContext, IDictionary<string, ISet<string>>>
{
    private readonly IDatabase _database;

    public SqlHasUserVisibilityPolicyAccessQuery(IDatabase database)
    {
        _database = database;
    }

    public IDictionary<string, ISet<string>> Ask(HasUserVisibilityPolicyAccessContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        var parameters = new InnovatorDBCommandParameterCollection
        {
            { "@itemIds", InnovatorDataType.String, string.Join(",", context.ItemIds) },
        };

        return _database.InnDatabase.ExecuteSelectCommand(context.UserVisibilityPolicySql, parameters).Enumerate()
            .GroupBy(r => r.GetValue<string>("ItemId"), r => r.GetValue<string>("SOURCE_IDENTITY_ID"), GuidModuleInternal.EqualityComparer)
            .ToDictionary(g => g.Key, g => (ISet<string>)new HashSet<string>(g, GuidModuleInternal.EqualityComparer), GuidModuleInternal.EqualityComparer);
    }
}
