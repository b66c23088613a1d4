/*
 * MaxProperty is an AggregateProperty with no members of its own; GetItem.SetCondition creates it
 * when it rewrites Max aggregates. Its SQL builder differs from the generic builder only by
 * setting the inherited aggregate name field to MAX.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class MaxProperty : AggregateProperty
    {
        internal MaxProperty(IList<string> originalCountRefIdPath, string propertyName, QueryItem queryItem, 
            string uniqueSuffix, ServerCoreObjects serverCoreObjects, Innovator innovator, VariableStorage variableStorage, GetItemInternal getItemInternal, Aras.Server.Core.Abstractions.Internal.IInnovatorVariables variables, ILoggerFactory loggerFactory) : base(originalCountRefIdPath, propertyName, queryItem, uniqueSuffix, serverCoreObjects, innovator, variableStorage, getItemInternal, variables, loggerFactory)
        {
        }
    }

    internal class MaxPropertyInfoSqlQueryBuilder : AggregatePropertyInfoSqlQueryBuilder<MaxProperty>
    {
        internal MaxPropertyInfoSqlQueryBuilder(MaxProperty maxProperty) : base(maxProperty)
        {
            _sqlAggregateName = "MAX";
        }
    }
}
