/*
 * Merges a name-to-value map into the parameter relationships of a query definition. Parameters
 * that already exist get their value overwritten. Names that are not yet present are added as new
 * relationships. A null or empty map changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;

namespace Aras.QueryBuilder.DataModel
{
    internal static class ParametersHelper
    {
        internal static void AppendParameters(Dictionary<string, string> qbParametersValueByName,
            Item queryDefinition)
        {
            if(qbParametersValueByName != null && qbParametersValueByName.Keys.Count > 0 )
            {
                var parent = queryDefinition;
                var existingParameters = parent.getRelationships(ItemTypeNames.QueryParameter);
                var count = existingParameters.getItemCount();
                var existingParamNames = new List<string>();
                for (var i = 0; i < count; i++)
                {
                    var parameter = existingParameters.getItemByIndex(i);
                    var name = parameter.getProperty("name");
                    existingParamNames.Add(name);

                    // An existing parameter whose name is missing from the map keeps its value,
                    // and no parameter is removed.
                    if (qbParametersValueByName.TryGetValue(name, out string updatedValue))
                    {
                        parameter.setProperty("value", updatedValue);
                    }
                }

                // With map keys {a, b} and an existing parameter a, only b is left to add.
                var remainingParameters = qbParametersValueByName.Keys.Except(existingParamNames);
                foreach(var paramName in remainingParameters)
                {
                    // The new item is created through the query definition's own Innovator and
                    // attached to that same item as a relationship.
                    var newParameter = queryDefinition.getInnovator().newItem(ItemTypeNames.QueryParameter);
                    newParameter.setProperty("name", paramName);
                    newParameter.setProperty("value", qbParametersValueByName[paramName]);
                    parent.addRelationship(newParameter);
                }
            }
        }
    }
}
