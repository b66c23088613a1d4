/*
 * Adds one select property, named at construction, to each visited query item that has no outgoing
 * references, so only leaf items of a query definition gain it. Visiting a reference or the
 * definition itself does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class AppendSelectPropertyToLeafQueryItem : QueryDefinitionVisitor
{
    private readonly string _propertyNameToAppend;

    public AppendSelectPropertyToLeafQueryItem(string propertyNameToAppend)
    {
        _propertyNameToAppend = propertyNameToAppend;
    }

    public override void Visit(QueryItem queryItem)
    {
        if (!queryItem.OutgoingReferences.Any())
        {
            // The selection is replaced by a new set built from the old properties plus the new
            // one, rather than changed in place.
            queryItem.SelectProperties = new HashSet<QueryItemProperty>(queryItem.SelectProperties.Append(
                new QueryItemProperty
                {
                    QueryItem = queryItem,
                    Name = _propertyNameToAppend
                }));
        }
    }

    public override void Visit(QueryReference queryReference)
    {
    }

    public override void Visit(QueryDefinition queryDefinition)
    {
    }
}
