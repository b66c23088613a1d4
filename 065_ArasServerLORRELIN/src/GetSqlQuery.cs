namespace Aras.Server.LORRELIN;

using Aras.Mediator;

/// <summary>
/// Represents a command to form SQL query.
/// </summary>
/// <param name="ClassificationIsNull">If classification value is null or undefined (if selection doesn't contain this
/// value).</param>
internal sealed record GetSqlQuery(bool ClassificationIsNull) : IAction<string>;
