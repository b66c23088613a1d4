/*
 * Parses a Mac condition into a query builder expression and returns any parse errors through an
 * out list.
 */
using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMacConditionParser
    {
        QueryDefinitionParser Parser { get; }

        Expression Parse(MacCondition condition, out IList<string> errors);
    }
}
