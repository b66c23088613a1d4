/*
 * Maps a query item alias to the current-user or current-item entity using ordinal comparison,
 * which is case-sensitive. For example, "currentuser" is rejected, and any unrecognised alias
 * throws InvalidOperationException.
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal static class CurrentEntityTypeGetter
{
    internal const string UserQueryItemAlias = "CurrentUser";
    internal const string ItemQueryItemAlias = "CurrentItem";

    internal static CurrentEntityType GetEntityType(string queryItemAlias) =>
        queryItemAlias switch
        {
            _ when UserQueryItemAlias.Equals(queryItemAlias, StringComparison.Ordinal) =>
            CurrentEntityType.CurrentUser,
            _ when ItemQueryItemAlias.Equals(queryItemAlias, StringComparison.Ordinal) =>
            CurrentEntityType.CurrentItem,
            _ => throw new InvalidOperationException(FormattableString.Invariant($"Unknown alias: {queryItemAlias}"))
        };
}
