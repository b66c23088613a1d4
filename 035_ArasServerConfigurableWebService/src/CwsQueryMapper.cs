using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Aras.Server.ConfigurableWebServices.Models;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices;

/// <summary>
/// Provides methods for mapping HTTP URIs to OData queries.
/// </summary>
internal class CwsQueryMapper : ICwsQueryMapper
{
    /// <summary>
    /// Converts a CWS processing context to a string that represents an OData query.
    /// </summary>
    /// <param name="processingContext">The CWS processing context.</param>
    /// <returns>A string representing the OData query.</returns>
    public string ToInnovatorODataQuery(CwsProcessingContextBase processingContext)
    {
        // The path is rewritten first because the select and expand conversions below need the
        // type it resolves; for an operation import with no return type that type is null.
        string newOdataUri = ConvertUri(processingContext.ODataUri.Path, processingContext.SchemaDefinition, processingContext.EdmModel.EntityContainer.Namespace, out var requestedType);

        Dictionary<string, Microsoft.Extensions.Primitives.StringValues> queryString = QueryHelpers.ParseQuery(processingContext.Request.QueryString);

        // Only $select and $expand carry schema names that must be mapped; every other query
        // option is passed through unchanged.
        if (queryString.TryGetValue("$select", out var selectOption))
        {
            queryString["$select"] = ConvertSelect(selectOption!, requestedType, processingContext.SchemaDefinition);
        }

        if (queryString.TryGetValue("$expand", out var expandOption))
        {
            queryString["$expand"] = ConvertExpands(expandOption!, requestedType, processingContext.SchemaDefinition);
        }

        // Only the default context keeps the resolved root type, which later drives the default
        // select added on GET.
        if (processingContext is CwsProcessingContext defaultProcessingContext)
        {
            defaultProcessingContext.RootType = requestedType;
        }

        // QueryString.Create re-encodes the edited options, so the result is the rewritten path
        // followed by "?$select=...".
        return $"{newOdataUri}{Microsoft.AspNetCore.Http.QueryString.Create(queryString)}";
    }

    /// <summary>
    /// Converts the select part of an OData query to its Innovator form.
    /// </summary>
    /// <param name="selectPart">The select part of the OData query.</param>
    /// <param name="requestedType"><see cref="TypeDefinition"/> of the requested entity.</param>
    /// <param name="schemaDefinition">Schema definition</param>
    /// <returns>The converted select part.</returns>
    private static string ConvertSelect(string selectPart, TypeDefinition requestedType, SchemaDefinition schemaDefinition)
    {
        // A selected name that matches a relationship becomes the item type of that relationship's
        // target type; any other name is kept, so plain properties must share their name with the
        // server.
        IEnumerable<string> convertedSelect = new SelectStatement(selectPart).SelectProperties.Select(property =>
        {
            return requestedType.Relationships.TryGetValue(property.Name, out var relationshipDefinition)
                       ? schemaDefinition.Types[relationshipDefinition.Type].ItemType
                       : property.Name;
        });

        return string.Join(",", convertedSelect);
    }

    /// <summary>
    /// Converts the expand properties of an OData query to their Innovator form.
    /// </summary>
    /// <param name="expandPropertiesString">The expand properties as a string.</param>
    /// <param name="requestedType"><see cref="TypeDefinition"/> of the requested entity.</param>
    /// <param name="schemaDefinition">Schema definition</param>
    /// <returns>The converted expand properties.</returns>
    private static string ConvertExpands(string expandPropertiesString, TypeDefinition requestedType, SchemaDefinition schemaDefinition)
    {
        // Keys are the converted names, so two expands that map to the same item type collapse
        // into one entry and the later one wins.
        var convertedExpandsDictionary = new Dictionary<string, string>();
        var expandOptionsCollection = QueryOptions.GetExpandOptions(expandPropertiesString);

        foreach ((string subPropertyName, string subPropertyConditionOrSet) in expandOptionsCollection)
        {
            string convertedSubPropertyName;
            RelationshipDefinition? relationship;

            // If the subproperty has a relationship, then its type will be stored in a relationship, otherwise it will be stored as a regular property
            if (requestedType.Relationships.TryGetValue(subPropertyName, out relationship))
            {
                convertedSubPropertyName = schemaDefinition.Types[relationship.Type].ItemType;
            }
            else
            {
                convertedSubPropertyName = subPropertyName;
            }

            // A bare expand with no nested options is stored as null and written back as just the
            // name, without parentheses.
            if (subPropertyConditionOrSet is null)
            {
                convertedExpandsDictionary[convertedSubPropertyName] = null!;
                continue;
            }

            var subPropertyExpandOptions = QueryOptions.SplitExpandCondition(subPropertyConditionOrSet);
            // Nested options are resolved against the target type, taken from the relationship
            // when there is one, else from the property; a name that is neither throws
            // KeyNotFoundException.
            TypeDefinition subPropertyType = relationship is not null ? schemaDefinition.Types[relationship.Type] : schemaDefinition.Types[requestedType.Properties[subPropertyName].Type];
            convertedExpandsDictionary[convertedSubPropertyName] = ConvertExpandOptions(subPropertyExpandOptions, subPropertyType, schemaDefinition);
        }

        // Example: "Parts($select=name)" becomes "<ItemType>($select=name)", while a bare "Owner"
        // stays "Owner".
        var converted = convertedExpandsDictionary.Select(expand => expand.Value == null
                                                               ? expand.Key
                                                               : $"{expand.Key}({expand.Value})");
        return string.Join(',', converted);
    }

    /// <summary>
    /// Converts the given <paramref name="expandOptions"/> to a formatted string representation.
    /// </summary>
    /// <param name="expandOptions">The expand options to convert.</param>
    /// <param name="propertyType"><see cref="TypeDefinition"/> of the requested property.</param>
    /// <param name="schemaDefinition">Schema definition</param>
    /// <returns>The formatted string representation of the expand options.</returns>
    private static string ConvertExpandOptions(NameValueCollection expandOptions, TypeDefinition propertyType, SchemaDefinition schemaDefinition)
    {
        // Nested $expand is converted recursively against the expanded type, so deeper levels are
        // mapped the same way as the top level.
        string? expandPartQueryOption = expandOptions["$expand"];

        if (expandPartQueryOption is not null)
        {
            expandOptions["$expand"] = ConvertExpands(expandPartQueryOption, propertyType, schemaDefinition);
        }

        string? selectPartQueryOption = expandOptions["$select"];

        if (selectPartQueryOption is not null)
        {
            expandOptions["$select"] = ConvertSelect(selectPartQueryOption, propertyType, schemaDefinition);
        }

        // Options are joined with ';' as OData requires inside parentheses, e.g.
        // "$select=a;$top=5"; options other than $select and $expand pass through untouched.
        var converted = expandOptions.Cast<string>()
            .Select(optionKey => $"{optionKey}={expandOptions[optionKey]}");
        return string.Join(';', converted);
    }

    /// <summary>
    /// Converts OData URI segments consistent with the defined schema to a dynamic URI used for GET queries for requests that are not consistent with the defined schema.
    /// </summary>
    /// <param name="odataPath">The original request uri.</param>
    /// <param name="schemaDefinition">Schema definition</param>
    /// <param name="edmNamespace">Edm namespace.</param>
    /// <param name="currentType">The type of the requested entity.</param>
    /// <returns>Converted odata uri.</returns>
    [SuppressMessage("ReSharper", "CognitiveComplexity")]
    private static string ConvertUri(ODataPath odataPath, SchemaDefinition schemaDefinition, string edmNamespace, out TypeDefinition currentType)
    {
        // The segments are rewritten one by one while currentType tracks the schema type reached
        // so far; each case depends on the type set by the segments before it.
        var newRequestUri = new StringBuilder();
        var relationsExists = false;
        // Stays null if the path has no segment that sets a type, so callers must not assume a
        // type is resolved.
        currentType = null!;

        foreach (var segment in odataPath)
        {
            switch (segment)
            {
                case EntitySetSegment entitySetSegment:
                    currentType = schemaDefinition.Types[entitySetSegment.Identifier];
                    newRequestUri.Append('/');

                    // The null-forgiving comparison is a real null test: a type with an ItemType
                    // maps to that server name, otherwise the set identifier is used as is.
                    if (currentType.ItemType != null!) // If ItemType isn't null then the requested object is a relationship, otherwise it's a type
                    {
                        newRequestUri.Append(currentType.ItemType);
                    }
                    else
                    {
                        newRequestUri.Append(entitySetSegment.Identifier);
                    }

                    break;

                case NavigationPropertySegment navigationPropertySegment:
                    newRequestUri.Append('/');

                    // A navigation that is a plain property keeps its name; otherwise it must be a
                    // relationship, and the target item type replaces the name. An unknown name
                    // throws KeyNotFoundException.
                    if (currentType.Properties.TryGetValue(navigationPropertySegment.Identifier, out var property))
                    {
                        currentType = schemaDefinition.Types[property.Type];
                        newRequestUri.Append(navigationPropertySegment.Identifier);
                    }
                    else
                    {
                        var relationshipType = currentType.Relationships[navigationPropertySegment.Identifier].Type;
                        currentType = schemaDefinition.Types[relationshipType];
                        newRequestUri.Append(currentType.ItemType);
                    }

                    break;

                case KeySegment keySegment:
                    // Only the first key value is used, so composite keys are reduced to their
                    // first part and the value is wrapped in quotes.
                    var keyValue = keySegment.Keys.First().Value.ToString();
                    newRequestUri.Append(CultureInfo.InvariantCulture, $"('{keyValue}')");

                    // Once a reference link to a relationship has been seen, a key that follows
                    // also gets the reference suffix.
                    if (relationsExists)
                    {
                        newRequestUri.Append(CultureInfo.InvariantCulture, $"/{ODataRulesExtension.InnovatorRefSuffixKey}");
                    }

                    break;

                case NavigationPropertyLinkSegment navigationPropertyLinkSegment:
                    if (currentType.Relationships.TryGetValue(navigationPropertyLinkSegment.Identifier, out var relationshipDefinition))
                    {
                        currentType = schemaDefinition.Types[relationshipDefinition.Type];
                        relationsExists = true;
                        newRequestUri.Append(CultureInfo.InvariantCulture, $"/{currentType.ItemType}");

                        // The suffix is added here only when the link is the last segment; when a
                        // key follows, the key case adds it instead.
                        if (odataPath.LastSegment.Equals(navigationPropertyLinkSegment))
                        {
                            newRequestUri.Append(CultureInfo.InvariantCulture, $"/{ODataRulesExtension.InnovatorRefSuffixKey}");
                        }
                    }
                    else
                    {
                        var propertyType = currentType.Properties[navigationPropertyLinkSegment.Identifier].Type;
                        currentType = schemaDefinition.Types[propertyType];
                        newRequestUri.Append(CultureInfo.InvariantCulture, $"/{navigationPropertyLinkSegment.Identifier}/{ODataRulesExtension.InnovatorRefSuffixKey}");
                    }

                    break;

                case OperationImportSegment operationImportSegment:
                    currentType = null!;
                    // The namespace prefix is removed so the name matches the schema's method
                    // keys, e.g. "Ns.DoWork" becomes "DoWork".
                    var operationIdentifier = operationImportSegment.Identifier.Replace(edmNamespace + ".", string.Empty, System.StringComparison.Ordinal);
                    var methodDefinition = schemaDefinition.Methods[operationIdentifier];
                    var returnType = GetMethodReturnType(segment, methodDefinition);

                    if (!string.IsNullOrEmpty(returnType))
                    {
                        // A return type missing from the schema leaves currentType null, the same
                        // as a method with no return type.
                        schemaDefinition.Types.TryGetValue(returnType, out var type);
                        currentType = type!;
                    }

                    newRequestUri.Append(CultureInfo.InvariantCulture, $"/method.{methodDefinition.MethodName}");
                    break;

                case OperationSegment operationSegment:
                    // For bound operations the text before the parameter list is the bound type's
                    // return type, followed by "name = 'value'" pairs.
                    var operationInstanceIdentifier = GetMethodReturnType(segment, schemaDefinition.Methods[GetBoundItemTypeAlias(segment)]);
                    var methodName = schemaDefinition.Methods[GetBoundItemTypeAlias(operationSegment)].MethodName;
                    var operationParameters = $"{operationInstanceIdentifier}, {string.Join(',', operationSegment.Parameters.Select(p => $"{p.Name} = '{p.Value}'"))}";

                    newRequestUri.Append(CultureInfo.InvariantCulture, $"/method.{methodName}({operationParameters})");
                    break;

                // These segments keep their OData identifier unchanged and do not change
                // currentType.
                case PropertySegment:
                case ValueSegment:
                case CountSegment:
                    newRequestUri.Append('/');
                    newRequestUri.Append(segment.Identifier);
                    break;
            }
        }

        return newRequestUri.ToString();
    }

    /// <summary>
    /// Gets the return type of a method based on the given ODataPathSegment and MethodDefinition.
    /// </summary>
    /// <param name="segment">The ODataPathSegment representing the method.</param>
    /// <param name="methodDefinition">The MethodDefinition containing information about the method.</param>
    /// <returns>The return type of the method.</returns>
    private static string GetMethodReturnType(ODataPathSegment segment, MethodDefinition methodDefinition)
    {
        // A bound method takes its return type from the binding whose type matches the first
        // parameter's name; First throws if none matches.
        if (methodDefinition.BoundTo != null)
        {
            string itemTypeAlias = GetBoundItemTypeAlias(segment);
            BoundDefinition boundToDefinition = methodDefinition.BoundTo.First(boundTo => boundTo.Type == itemTypeAlias);
            return boundToDefinition.Return?.Type;
        }
        else
        {
            return methodDefinition.Return?.Type;
        }
    }

    /// <summary>
    /// Retrieves the alias of the bound item type from the given ODataPathSegment.
    /// </summary>
    /// <param name="segment">The ODataPathSegment to retrieve the item type alias from.</param>
    /// <returns>The alias of the bound item type.</returns>
    private static string GetBoundItemTypeAlias(ODataPathSegment segment)
    {
        // The alias is taken from the name of the first parameter of the first overload; the
        // segment must be an OperationSegment or this throws.
        return (segment as OperationSegment).Operations.First().Parameters.First().Name;
    }
}
