/*
 * Mediator request for an IInnovatorDataSet, keyed by a column name and an id list.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Abstractions.Internal;

/// <summary>
/// additionalWhereClause may be omitted, in which case it stays null.
/// </summary>
public sealed record GetUserInfoDataSet(string columnName, IList<string> idlist, string additionalWhereClause = null)
    : IAction<IInnovatorDataSet>;
