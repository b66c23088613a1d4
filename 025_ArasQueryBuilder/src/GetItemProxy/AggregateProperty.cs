/*
 * Bundles a path of query item reference ids and a target property name with the server objects,
 * variables and logging factory as read-only fields of an integer-typed property info. The
 * constructor only stores these and derives the property's identity.
 */
using Aras.IOM;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Aras.QueryBuilder.GetItemProxy
{
    class AggregateProperty : IntegerPropertyInfo
    {
        /// <summary>
        /// Kept as the caller's list reference, so later changes to that list show through here.
        /// </summary>
        internal readonly IList<string> TargetQueryItemRefIdPath;
        internal readonly ServerCoreObjects ServerCoreObjects;
        internal readonly GetItemInternal GetItemInternal;
        internal readonly VariableStorage VariableStorage;
        internal readonly IInnovatorVariables Variables;
        internal readonly Property Property;
        internal readonly Innovator Innovator;
        internal readonly ILoggerFactory LoggerFactory;
        internal readonly string TargetPropertyName;

        /// <summary>
        /// A property of the query item's type named after its kind and the unique suffix, which
        /// the query's condition compares as any other property.
        /// </summary>
        internal AggregateProperty(IList<string> targetQueryItemRefIdPath, string targetPropertyName, QueryItem queryItem, string uniqueSuffix,
            ServerCoreObjects serverCoreObjects, Innovator innovator, VariableStorage variableStorage, GetItemInternal getItemInternal,
            IInnovatorVariables variables, ILoggerFactory loggerFactory)
        {
            TargetQueryItemRefIdPath = targetQueryItemRefIdPath;
            TargetPropertyName = targetPropertyName;
            ServerCoreObjects = serverCoreObjects;
            Innovator = innovator;
            VariableStorage = variableStorage;
            GetItemInternal = getItemInternal;
            Variables = variables;
            LoggerFactory = loggerFactory;
            // GetType() yields the runtime type, so a subclass prefixes its own name; suffix "_1"
            // here gives "AggregateProperty_1" for both Id and Name.
            Id = Name = GetType().Name + uniqueSuffix;
            SourceId = queryItem.ItemTypeId;
            // Built after Name is set so the wrapped property carries that name.
            Property = new Property(new QueryItemProperty { Name = Name, QueryItem = queryItem });
        }
    }
}
