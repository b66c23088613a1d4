/*
 * Holds a mutable list of join records, created empty.
 */
using System.Collections.Generic;

namespace Aras.QueryBuilder;

internal class JoinInfo
{
    public List<JoinRecord> JoinMap { get; } = new();
}
