/*
 * An AggregateProperty subtype that passes every constructor argument to its base and also keeps
 * the property name in a readonly field of its own.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder.GetItemProxy;

internal class MinProperty : AggregateProperty
{
	internal readonly string PropertyName;

    internal MinProperty(IList<string> originalCountRefIdPath,
        string propertyName,
        QueryItem queryItem,
        string uniqueSuffix,
        ServerCoreObjects serverCoreObjects,
        Aras.IOM.Innovator innovator,
        VariableStorage variableStorage,
        GetItemInternal getItemInternal,
        IInnovatorVariables variables,
        ILoggerFactory loggerFactory) :
        base(originalCountRefIdPath,
            propertyName,
            queryItem,
            uniqueSuffix,
            serverCoreObjects,
            innovator,
            variableStorage,
            getItemInternal,
            variables,
            loggerFactory)
    {
        // The name is passed to the base and is also kept here.
        PropertyName = propertyName;
    }
}
