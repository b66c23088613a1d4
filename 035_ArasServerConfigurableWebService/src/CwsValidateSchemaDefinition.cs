/*
 * Validates a web-service schema definition, a JSON text carried in the request item's
 * schema_definition property, and throws InvalidOperationException with a looked-up message at the
 * first rule it breaks. Main skips requests that do not touch the property and rejects empty text.
 * It then deserializes the text and reparses it to find repeated aliases as written. Lists, types
 * and methods are checked next, in that order, against the item types, properties, lists,
 * relationship types and methods held in the injected caches. All helpers work only on their
 * arguments and the read-only fields, so each call validates one definition on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.ConfigurableWebServices
{
    internal class CwsValidateSchemaDefinition : IInternalMethod
    {
        private const string FileTypeName = "File";
        /// <summary>
        /// Allows a letter or underscore first, then at most 127 letters, digits or underscores, so
        /// an alias has 1 to 128 characters; "_a1" passes and "1a" fails.
        /// </summary>
        private const string AliasPattern = @"^[a-zA-Z_][a-zA-Z_\d]{0,127}$";
        /// <summary>
        /// Actions a type whose item type is polymorphic may not declare; ValidateActions rejects
        /// them.
        /// </summary>
        private static readonly string[] DeniedActionsForPolyItems = new[] { "add", "delete", "edit" };
        /// <summary>
        /// Actions denied to the File type; ValidateFileType checks them.
        /// </summary>
        private static readonly string[] DeniedActionsForFileType = new[] { "add", "edit" };
        /// <summary>
        /// Display types that a schema property typed "String" may map to;
        /// ValidatePrimitiveProperty tests membership with exact case.
        /// </summary>
        private static readonly string[] TypesMappedToString = new string[]
        {
            "String", "Color", "Formatted Text", "Image", "Text", "Sequence", "Multilingual String", "MD5"
        };
        /// <summary>
        /// Names no list, type, collection or method alias may take, compared without regard to
        /// case.
        /// </summary>
        private static readonly string[] ReservedAliases = new string[]
        {
            "VaultCommitTransaction", "VaultBeginTransaction", "VaultRollbackTransaction"
        };
        /// <summary>
        /// Lets JSON property names bind whatever their case, so "types" and "Types" both fill the
        /// same member.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };
        /// <summary>
        /// Property names that must be declared with type "String"; once that holds,
        /// ValidateProperties does no further checks on them.
        /// </summary>
        private static readonly HashSet<string> StringTypeProperties = new()
        {
            "id", "config_id"
        };
        /// <summary>
        /// Item type lookups by name or id, used to confirm that schema item types exist and to
        /// read their properties and implementation type.
        /// </summary>
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheProperties _cacheProperties;
        private readonly ICacheList _cacheList;
        private readonly ICacheRelationshipType _cacheRelationshipType;
        private readonly ICacheMethod _cacheMethod;
        /// <summary>
        /// Turns error keys and their arguments into the message text of every exception thrown
        /// here.
        /// </summary>
        private readonly IErrorLookup _errorLookup;

        /// <summary>
        /// Receives its caches and error lookup from the caller and only stores them; no validation
        /// state is kept between calls.
        /// </summary>
        public CwsValidateSchemaDefinition(
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            ICacheList cacheList,
            ICacheRelationshipType cacheRelationshipType,
            ICacheMethod cacheMethod,
            IErrorLookup errorLookup)
        {
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _cacheList = cacheList;
            _cacheRelationshipType = cacheRelationshipType;
            _cacheMethod = cacheMethod;
            _errorLookup = errorLookup;
        }

        /// <summary>
        /// Runs the checks in a fixed order, so the error a caller sees for a definition with
        /// several faults is the first one along this path; outDom and eventData are not read.
        /// </summary>
        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var item = inDom.GetNotNullRequestItem(_errorLookup);

            string itemAction = item.GetAttribute("action");
            string schemaDefinitionJson = item.GetItemProperty("schema_definition");

            // An edit that does not send schema_definition has nothing to validate and passes; an
            // add is always validated.
            if (IsNotSchemaDefinitionPropertyUpdating(itemAction, schemaDefinitionJson))
            {
                return;
            }

            // Whitespace is stripped before comparing, so "{ \n }" counts as empty as well as
            // null, "" or blank text.
            if (string.IsNullOrWhiteSpace(schemaDefinitionJson) || Regex.Replace(schemaDefinitionJson, @"\s+", string.Empty) == "{}")
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_SchemaDefinitionCannotBeEmpty"));
            }

            SchemaDefinition schemaDefinition;
            try
            {
                // FillCollections is applied to the deserialized result before any validation
                // reads its members.
                schemaDefinition = JsonSerializer.Deserialize<SchemaDefinition>(schemaDefinitionJson, JsonSerializerOptions).FillCollections();
            }
            catch (JsonException ex)
            {
                // Only JsonException is turned into the localized deserialize error; any other
                // exception passes up unchanged.
                throw new InvalidOperationException(_errorLookup.Lookup("cws_UnableToDeserializeSchemaDefinition", ex.Message));
            }

            // Reparses the raw text because alias uniqueness must be judged on the names as
            // written, with case ignored.
            ValidateSchemaDefinitionJson(schemaDefinitionJson);

            ValidateFormatVersion(schemaDefinition.FormatVersion);
            // Lists go first because ValidateTypes and the collection checks rely on list aliases
            // that have already passed their own rules.
            ValidateLists(schemaDefinition.Lists);
            ValidateTypes(schemaDefinition.Types, schemaDefinition.Lists);
            ValidateMethods(schemaDefinition.Methods, schemaDefinition.Types);
        }

        /// <summary>
        /// True only when the action is not "add" (any case) and the property is absent; e.g.
        /// "edit" with null gives true, while "ADD" with null, or "edit" with "", gives false and
        /// goes on to validation.
        /// </summary>
        private static bool IsNotSchemaDefinitionPropertyUpdating(string itemAction, string schemaDefinitionJson)
        {
            return !itemAction.Equals("add", StringComparison.OrdinalIgnoreCase) && schemaDefinitionJson == null;
        }

        /// <summary>
        /// Each alias group fails when its count differs from the count of distinct upper-invariant
        /// forms; ["Part","part"] gives 2 against 1 and throws. Types are checked first, then
        /// lists, then each type's collections, then methods.
        /// </summary>
        private void ValidateSchemaDefinitionJson(string schemaDefinition)
        {
            var jsonDocument = JsonDocument.Parse(schemaDefinition);

            // GetTypeAliases is a lazy iterator, so its missing or null Types errors are raised
            // here, while ToList runs.
            var typesAliases = GetTypeAliases(jsonDocument).ToList();
            if (typesAliases.Count != typesAliases.Select(alias => alias.ToUpperInvariant()).Distinct().Count())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_TypeAliasesCannotHaveDuplicates"));
            }
            var listAliases = GetListAliases(jsonDocument).ToList();
            if (listAliases.Count != listAliases.Select(alias => alias.ToUpperInvariant()).Distinct().Count())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_ListAliasesCannotHaveDuplicates"));
            }
            // Building this map also rejects null type entries and misused list collections,
            // before any collection aliases are compared.
            foreach (var collectionAliases in GetCollectionTypeAliases(jsonDocument))
            {
                if (collectionAliases.Value.Count != collectionAliases.Value.Select(alias => alias.ToUpperInvariant()).Distinct().Count())
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionAliasesCannotHaveDuplicates", collectionAliases.Key));
                }
            }
            var methodAliases = GetMethodAliases(jsonDocument).ToList();
            if (methodAliases.Count != methodAliases.Select(alias => alias.ToUpperInvariant()).Distinct().Count())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_MethodAliasesCannotHaveDuplicates"));
            }
        }

        /// <summary>
        /// Types is required: a missing member or an explicit null throws; otherwise each property
        /// name of the Types object is one alias.
        /// </summary>
        private IEnumerable<string> GetTypeAliases(JsonDocument schemaDefinition)
        {
            if (schemaDefinition.RootElement.TryGetPropertyCaseInsensitive("Types", out var typesElement))
            {
                if (typesElement.ValueKind == JsonValueKind.Null)
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_TypesCannotBeNull"));
                }
                foreach (var type in typesElement.EnumerateObject())
                {
                    yield return type.Name;
                }
            }
            else
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_SchemaDefinitionMustContainTypes"));
            }
        }

        /// <summary>
        /// Lists is optional; when the member is missing, the out element keeps its default with
        /// ValueKind Undefined and no aliases are yielded.
        /// </summary>
        private static IEnumerable<string> GetListAliases(JsonDocument schemaDefinition)
        {
            schemaDefinition.RootElement.TryGetPropertyCaseInsensitive("Lists", out var listsElement);
            if (listsElement.ValueKind == JsonValueKind.Undefined)
            {
                yield break;
            }
            foreach (var type in listsElement.EnumerateObject())
            {
                yield return type.Name;
            }
        }

        /// <summary>
        /// Maps each type alias to its collection aliases; types whose Collections is missing or
        /// null get no entry.
        /// </summary>
        private Dictionary<string, List<string>> GetCollectionTypeAliases(JsonDocument schemaDefinition)
        {
            var typeCollectionsAliases = new Dictionary<string, List<string>>();

            // The return value is not needed because GetTypeAliases has already required Types to
            // be present and not null.
            schemaDefinition.RootElement.TryGetPropertyCaseInsensitive("Types", out var typesElement);
            foreach (var type in typesElement.EnumerateObject())
            {
                if (type.Value.ValueKind == JsonValueKind.Null)
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_TypeCannotBeNull", type.Name));
                }
                if (type.Value.TryGetPropertyCaseInsensitive("Collections", out var collectionJson) && collectionJson.ValueKind != JsonValueKind.Null)
                {
                    ValidateMultiValueLists(schemaDefinition, collectionJson, type.Name);

                    var collectionAliases = new List<string>();
                    collectionAliases.AddRange(collectionJson.EnumerateObject().Select(alias => alias.Name));
                    // Add cannot meet a repeated key here, because repeated type aliases, exact or
                    // differing only in case, were rejected just before this map is built.
                    typeCollectionsAliases.Add(type.Name, collectionAliases);
                }
            }

            return typeCollectionsAliases;
        }

        /// <summary>
        /// A collection written as an object whose Type names a list alias, compared without case,
        /// must contain only that Type member; {"Type":"Colors"} passes, while
        /// {"Type":"Colors","Extra":1} throws.
        /// </summary>
        private void ValidateMultiValueLists(JsonDocument schemaDefinition, JsonElement collection, string typeAlias)
        {
            var collectionsWhichReferenceToMultiValueLists = collection.EnumerateObject()
                .Where(element => element.Value.ValueKind == JsonValueKind.Object);
            foreach (var element in collectionsWhichReferenceToMultiValueLists)
            {
                var collectionProperties = element.Value.EnumerateObject().ToList();
                // Matches "Type" with exact case; when it is missing, the default JsonProperty has
                // an Undefined value, and that entry is skipped by the string check below.
                var typeProperty = collectionProperties.FirstOrDefault(property => property.Name == "Type");
                if (typeProperty.Value.ValueKind == JsonValueKind.Null ||
                    typeProperty.Value.ValueKind != JsonValueKind.String)
                {
                    continue;
                }
                var propertyTypeAlias = typeProperty.Value.GetString();
                // List aliases are enumerated again for each object entry, straight from the
                // parsed document.
                if (GetListAliases(schemaDefinition).Contains(propertyTypeAlias, StringComparer.OrdinalIgnoreCase) &&
                    collectionProperties.Count != 1)
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionListMustContainOnlyTypeProperty", typeAlias, element.Name));
                }
            }
        }

        /// <summary>
        /// Methods is optional and yields nothing when the member is absent.
        /// </summary>
        private static IEnumerable<string> GetMethodAliases(JsonDocument schemaDefinition)
        {
            schemaDefinition.RootElement.TryGetPropertyCaseInsensitive("Methods", out var methodsElement);
            if (methodsElement.ValueKind == JsonValueKind.Undefined)
            {
                yield break;
            }
            foreach (var method in methodsElement.EnumerateObject())
            {
                yield return method.Name;
            }
        }

        /// <summary>
        /// Only the exact text "1.0" is accepted; null, "1" or "2.0" throw.
        /// </summary>
        private void ValidateFormatVersion(string formatVersion)
        {
            if (formatVersion != "1.0")
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_FormatVersionChangeIsForbidden"));
            }
        }

        /// <summary>
        /// Needs at least one type whose actions include "get" or "getlist" unless Types is empty.
        /// Required data is checked before anything reads ItemType or Collections, and item types
        /// are confirmed to exist before the loop calls GetItemType.
        /// </summary>
        private void ValidateTypes(
            IDictionary<string, TypeDefinition> types,
            IDictionary<string, ListDefinition> lists)
        {
            bool isRootTypeSpecified = types.Select(type => type.Value.Actions)
                .Any(actions => actions != null && (actions.Contains("getlist") || 
                                                    actions.Contains("get")));
            if (types.Count > 0 && !isRootTypeSpecified)
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_TypesMustContainRootType"));
            }
            ValidateRequiredData(types);
            ValidateAliasesByGeneralRules(types.Keys);
            // Case-insensitive copies let later lookups accept a type or list alias written in any
            // case; the copy cannot meet a case-only key clash, since such aliases were rejected
            // earlier.
            IDictionary<string, TypeDefinition> typesIgnoreCase = 
                new Dictionary<string, TypeDefinition>(types, StringComparer.OrdinalIgnoreCase);
            IDictionary<string, ListDefinition> listsIgnoreCase = 
                new Dictionary<string, ListDefinition>(lists, StringComparer.OrdinalIgnoreCase);

            ValidateInnovatorItemTypesCorrelation(typesIgnoreCase.Values);
            // Picks types aliased "File" in any case, or mapped to the item type "File" with exact
            // case, so ValidateFileType can demand both at once.
            ValidateFileType(typesIgnoreCase.Where(type => type.Key.Equals(FileTypeName, StringComparison.OrdinalIgnoreCase) ||
                                                            type.Value.ItemType.Equals(FileTypeName, StringComparison.Ordinal)));

            foreach (var type in typesIgnoreCase)
            {
                var itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, type.Value.ItemType);
                ValidateActions(type, itemTypeInfo.ImplementationType);
                ValidateProperties(type, typesIgnoreCase, listsIgnoreCase.Keys, itemTypeInfo);
                ValidateCollections(type, typesIgnoreCase, listsIgnoreCase);
            }
        }

        /// <summary>
        /// Checks list aliases, confirms every list name exists, then requires each list to declare
        /// values.
        /// </summary>
        private void ValidateLists(IDictionary<string, ListDefinition> lists)
        {
            ValidateAliasesByGeneralRules(lists.Keys);
            ValidateInnovatorListTypesCorrelation(lists.Values);
            foreach (var list in lists)
            {
                ValidateListValues(list.Key, list.Value);
            }
        }

        /// <summary>
        /// Runs three checks in order: spaces first, so that case gets its own message, then
        /// reserved names, then the pattern. The reserved-name message lists all reserved names,
        /// not only the ones that matched.
        /// </summary>
        private void ValidateAliasesByGeneralRules(ICollection<string> aliases)
        {
            var aliasesWhichContainSpaces = aliases.Where(alias => alias.Contains(' ', StringComparison.Ordinal));
            if (aliasesWhichContainSpaces.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_AliasesCannotContainSpaces", string.Join(", ", aliasesWhichContainSpaces)));
            }
            if (aliases.Intersect(ReservedAliases, StringComparer.OrdinalIgnoreCase).Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_AliasesCannotBeEqualToReservedAliases", string.Join(", ", ReservedAliases)));
            }
            var incorrectAliases = FindIncorrectAliases(aliases).ToList();
            if (incorrectAliases.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_AliasesMustMatchThePattern", string.Join(", ", incorrectAliases)));
            }
        }

        private static IEnumerable<string> FindIncorrectAliases(ICollection<string> aliases)
        {
            return aliases.Where(alias => !Regex.IsMatch(alias, AliasPattern));
        }

        /// <summary>
        /// Null and empty value collections are both rejected with the same error.
        /// </summary>
        private void ValidateListValues(string listAlias, ListDefinition list)
        {
            if (list.Values == null || list.Values.Count == 0)
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_ListMustContainValues", listAlias));
            }
        }

        /// <summary>
        /// Each distinct item type name must resolve and match the cached name with exact case, so
        /// "part" fails even if the cache finds "Part"; all misses are gathered and reported in one
        /// error.
        /// </summary>
        private void ValidateInnovatorItemTypesCorrelation(ICollection<TypeDefinition> typeDefinitions)
        {
            var types = typeDefinitions.Select(type => type.ItemType).Distinct().ToList();
            var unknownTypes = new List<string>();
            foreach (var typeName in types)
            {
                var itemType = _cacheItemType.TryGetItemType(CriteriaType.Name, typeName);
                if (itemType == null || !string.Equals(itemType.Name, typeName, StringComparison.Ordinal))
                {
                    unknownTypes.Add(typeName);
                }
            }
            if (unknownTypes.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_TypesContainUnknownTypes", string.Join(", ", unknownTypes)));
            }
        }

        /// <summary>
        /// An ArgumentException from the list lookup, or a cached keyed name that differs in case,
        /// marks the name unknown; all unknown names are reported together.
        /// </summary>
        private void ValidateInnovatorListTypesCorrelation(ICollection<ListDefinition> listDefinitions)
        {
            var listTypes = listDefinitions.Select(list => list.ListType).Distinct().ToList();
            var unknownLists = new List<string>();
            foreach (var listName in listTypes)
            {
                try
                {
                    var innovatorList = _cacheList.GetList(listName, CriteriaType.Name);
                    if (!string.Equals(innovatorList.KeyedName, listName, StringComparison.Ordinal))
                    {
                        unknownLists.Add(listName);
                    }
                }
                catch (ArgumentException)
                {
                    unknownLists.Add(listName);
                }
            }
            if (unknownLists.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_ListsContainUnknownLists", string.Join(", ", unknownLists)));
            }
        }

        /// <summary>
        /// Rejects blank type aliases, blank item types, null collection maps and blank collection
        /// aliases, so later steps can use these values directly.
        /// </summary>
        private void ValidateRequiredData(IDictionary<string, TypeDefinition> types)
        {
            foreach (var type in types)
            {
                if (string.IsNullOrWhiteSpace(type.Key))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_TypeAliasesCannotBeEmpty"));
                }

                if (string.IsNullOrWhiteSpace(type.Value.ItemType))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_ItemTypeCannotBeNullOrEmpty", type.Key));
                }

                if (type.Value.Collections == null)
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionsCannotBeNull", type.Key));
                }

                if (type.Value.Collections.Keys.Any(alias => string.IsNullOrWhiteSpace(alias)))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionsAliasesCannotBeEmpty", type.Key));
                }
            }
        }

        /// <summary>
        /// A null actions list skips every check. Otherwise actions must be non-blank, free of
        /// repeats, present in the known actions list, and, for polymorphic item types, free of
        /// add, delete and edit.
        /// </summary>
        private void ValidateActions(KeyValuePair<string, TypeDefinition> type, ImplementationType implementationType)
        {
            if (type.Value.Actions != null)
            {
                if (type.Value.Actions.Any(action => string.IsNullOrWhiteSpace(action)))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_ActionsCannotContainNullOrEmptyValues", type.Key));
                }
                if (type.Value.Actions.Count != type.Value.Actions.Distinct().Count())
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_ActionsCannotContainDuplicates", type.Key));
                }
                var unknownActions = type.Value.Actions.Except(Constants.SchemaDefinition.Actions.ActionsList).ToList();
                if (unknownActions.Any())
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_ActionsContainTheFollowingUnknownActions", type.Key, string.Join(", ", unknownActions)));
                }

                if (implementationType == ImplementationType.Polymorphic)
                {
                    var deniedActions = type.Value.Actions.Intersect(DeniedActionsForPolyItems).ToList();
                    if (deniedActions.Any())
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_ActionsContainDeniedActions", type.Key, string.Join(", ", deniedActions)));
                    }
                }
            }
        }

        /// <summary>
        /// Properties must be present, named, known to the item type with exact case and include
        /// "id". Each one then needs a type; "id" and "config_id" must be "String", and other
        /// properties are matched to their item type property.
        /// </summary>
        private void ValidateProperties(
            KeyValuePair<string, TypeDefinition> type,
            IDictionary<string, TypeDefinition> types,
            ICollection<string> listAliases,
            ItemTypeInfo itemTypeInfo)
        {
            if (type.Value.Properties == null || type.Value.Properties.Count == 0)
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertiesMustBePresent", type.Key));
            }

            if (type.Value.Properties.Keys.Any(propertyName => string.IsNullOrWhiteSpace(propertyName)))
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertiesCannotContainEmptyNames", type.Key));
            }

            var innovatorProperties = itemTypeInfo.GetProperties(_cacheProperties)
                .Select(property => property.Name).ToList();
            // Except uses the default string comparison, so a name differing only in case from the
            // item type's property counts as unknown.
            var unknownProperties = type.Value.Properties.Keys.Except(innovatorProperties).ToList();
            if (unknownProperties.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertiesContainUnknownProperties", type.Key, string.Join(", ", unknownProperties)));
            }

            if (!type.Value.Properties.ContainsKey("id"))
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_IdPropertyMustBePresent", type.Key));
            }

            foreach (KeyValuePair<string, PropertyDefinition> schemaProperty in type.Value.Properties)
            {
                if (schemaProperty.Value == null)
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyCannotBeNull", type.Key, schemaProperty.Key));
                }

                if (string.IsNullOrWhiteSpace(schemaProperty.Value.Type))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertiesMustContainTypeSpecified", type.Key));
                }

                if (StringTypeProperties.Contains(schemaProperty.Key))
                {
                    if (schemaProperty.Value.Type != "String")
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_TypeOfIdPropertyMustBeString", type.Key));
                    }
                    continue;
                }

                if (schemaProperty.Value.Type == "Foreign")
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_UseUnderlyingTypeInsteadOfForeignType", type.Key, schemaProperty.Key));
                }

                // First cannot miss here, because every schema property name was just shown to
                // exist on the item type.
                var innovatorProperty = itemTypeInfo.GetProperties(_cacheProperties)
                    .First(property => property.Name.Equals(schemaProperty.Key, StringComparison.Ordinal));
                // A foreign property is replaced by the property it finally resolves to, so the
                // display type below is that of the underlying data.
                innovatorProperty = GetInnovatorForeignPropertyIfNeeded(innovatorProperty);
                var propertyDisplayType = innovatorProperty.DataType.Convert();

                if (schemaProperty.Value.Type.IsPrimitive())
                {
                    ValidatePrimitiveProperty(schemaProperty, propertyDisplayType, type);
                }
                else
                {
                    // Non-primitive types must name a schema type (types is case-insensitive here)
                    // or a list alias, also compared without case.
                    if (!types.ContainsKey(schemaProperty.Value.Type) &&
                        !listAliases.Contains(schemaProperty.Value.Type, StringComparer.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyTypeIsNotPrimitiveAndNotItemOrListProperty",
                            type.Key,
                            schemaProperty.Key,
                            schemaProperty.Value.Type));
                    }
                    if (innovatorProperty.DataType == PropertyType.mv_list)
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertiesContainRestrictedMultiValueProperty", type.Key, schemaProperty.Key));
                    }

                    // A schema type reference is allowed only on an "Item" property, and a list
                    // reference only on a List, Filter List or Color List property.
                    if (propertyDisplayType != "Item" &&
                        types.ContainsKey(schemaProperty.Value.Type))
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyIsNotItemPropertySoUsePrimitiveOrListType",
                            type.Key,
                            schemaProperty.Key,
                            schemaProperty.Value.Type));
                    }
                    
                    if (propertyDisplayType != "List" &&
                        propertyDisplayType != "Filter List" &&
                        propertyDisplayType != "Color List" &&
                        listAliases.Contains(schemaProperty.Value.Type, StringComparer.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyIsNotListPropertySoUsePrimitiveOrItemType",
                            type.Key,
                            schemaProperty.Key,
                            schemaProperty.Value.Type));
                    }

                    // The item type that the property's data source id resolves to must have a
                    // keyed name equal, with exact case, to the ItemType of the referenced schema
                    // type.
                    if (types.ContainsKey(schemaProperty.Value.Type) &&
                        !types[schemaProperty.Value.Type].ItemType.Equals(_cacheItemType.GetItemType(CriteriaType.Id, innovatorProperty.DataSource).KeyedName, StringComparison.Ordinal))
                    {
                        throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyTypeIsNotPropertyFromDatabase",
                            type.Key,
                            schemaProperty.Key,
                            schemaProperty.Value.Type));
                    }
                }
            }
        }

        /// <summary>
        /// The first lookup uses the foreign property's SourceId and DataSource. The second uses
        /// that result's DataSource with ForeignProperty. The result is checked again, so a foreign
        /// property that points to another foreign one is followed until a non-foreign property is
        /// reached.
        /// </summary>
        private PropertyInfo GetInnovatorForeignPropertyIfNeeded(PropertyInfo propertyInfo)
        {
            if (propertyInfo.DataType != PropertyType.foreign)
            {
                return propertyInfo;
            }
            var sourceProperty = _cacheProperties.GetPropertyInfoById(propertyInfo.SourceId, propertyInfo.DataSource);
            var foreignInnovatorProperty = _cacheProperties.GetPropertyInfoById(sourceProperty.DataSource, propertyInfo.ForeignProperty);
            return GetInnovatorForeignPropertyIfNeeded(foreignInnovatorProperty);
        }

        /// <summary>
        /// "String" accepts any display type in TypesMappedToString, such as "Text" or "MD5". Every
        /// other primitive must equal the display type exactly, so "Integer" on a "Decimal"
        /// property throws.
        /// </summary>
        private void ValidatePrimitiveProperty(KeyValuePair<string, PropertyDefinition> schemaProperty, string propertyDisplayType, KeyValuePair<string, TypeDefinition> type)
        {
            if (schemaProperty.Value.Type == "String")
            {
                if (!TypesMappedToString.Contains(propertyDisplayType))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyTypeCannotBeUsedForInnovatorProperty", new object[] { type.Key, schemaProperty.Key, schemaProperty.Value.Type, propertyDisplayType }));
                }
            }
            else if (schemaProperty.Value.Type != propertyDisplayType)
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_PropertyTypeDoesNotMatchTypeOfInnovatorProperty", new object[] { type.Key, schemaProperty.Key, schemaProperty.Value.Type, propertyDisplayType }));
            }
        }

        /// <summary>
        /// Collections must have valid aliases and non-null entries with a Type. Types may not
        /// repeat, ignoring case, and each must name a schema type or list. Relationship entries
        /// must map to relationship item types that the source item type allows.
        /// </summary>
        private void ValidateCollections(KeyValuePair<string, TypeDefinition> type, IDictionary<string, TypeDefinition> types, IDictionary<string, ListDefinition> lists)
        {
            ValidateAliasesByGeneralRules(type.Value.Collections.Keys);

            if (type.Value.Collections.Values.Any(collectionDefinition => collectionDefinition == null))
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionTypesCannotBeNull", type.Key));
            }

            // When no entry has a blank Type, FirstOrDefault returns the default pair, so any
            // other result means a collection was found without a type.
            var emptyCollection = type.Value.Collections.FirstOrDefault(collection => string.IsNullOrWhiteSpace(collection.Value.Type));
            if (!emptyCollection.Equals(new KeyValuePair<string, CollectionDefinition>()))
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionMustContainType", type.Key, emptyCollection.Key));
            }

            // Types repeated with case ignored fail; "Part" and "part" give one distinct value
            // against two collections.
            if (type.Value.Collections.Values.Select(collectionDefinition => collectionDefinition.Type).Distinct(StringComparer.OrdinalIgnoreCase).Count() != type.Value.Collections.Values.Count)
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionCanNotContainDuplicatedTypes", type.Key));
            }

            var knownTypes = types.Keys;
            var listAliases = lists.Keys;
            var collectionTypes = type.Value.Collections.Values.Select(collectionDefinition => collectionDefinition.Type)
                .Except(knownTypes, StringComparer.OrdinalIgnoreCase).Except(listAliases, StringComparer.OrdinalIgnoreCase).ToList();
            if (collectionTypes.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionTypesContainUnknownItemOrListTypes", type.Key, string.Join(", ", collectionTypes)));
            }

            // Each relationship entry is mapped, through the case-insensitive types map, to the
            // item type of the schema type its Type names.
            var relationshipTypes = type.Value.Relationships
                .Select(collection => types[collection.Value.Type].ItemType).Distinct().ToList();
            var unknownItemTypes = relationshipTypes
                .Where(name => !_cacheItemType.GetItemType(CriteriaType.Name, name).IsRelationship).ToList();
            if (unknownItemTypes.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_CollectionsTypesReferToTypesWhereItemTypesAreNotRelationshipTypes", type.Key, string.Join(", ", unknownItemTypes)));
            }

            ItemTypeInfo sourceItemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, type.Value.ItemType);
            // Allowed names come from the relationship types cached for the source item type's id
            // and are compared with exact case.
            var allowedRelationships =
                _cacheRelationshipType.GetRelTypesList(sourceItemTypeInfo.Id, false).Select(e => e.Name).ToArray();

            var invalidRelationships = relationshipTypes
                .Where(name => !allowedRelationships.Contains(name)).ToList();
            if (invalidRelationships.Any())
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_RelationshipTypeIsNotRelationshipTypeFromDatabase", type.Key, string.Join(", ", invalidRelationships)));
            }
        }

        /// <summary>
        /// Alias "File" and item type "File" must come together, either one without the other
        /// throws. A File type may not declare add or edit, while null actions pass.
        /// </summary>
        private void ValidateFileType(IEnumerable<KeyValuePair<string, TypeDefinition>> types)
        {
            foreach (var schemaType in types)
            {
                if (schemaType.Key.Equals(FileTypeName, StringComparison.OrdinalIgnoreCase) &&
                    !schemaType.Value.ItemType.Equals(FileTypeName, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_OnlyFileTypeCanHaveFileAlias", schemaType.Key));
                }
                if (!schemaType.Key.Equals(FileTypeName, StringComparison.OrdinalIgnoreCase) &&
                    schemaType.Value.ItemType.Equals(FileTypeName, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_FileTypeCanHaveOnlyFileAlias", schemaType.Key));
                }
                var deniedActions = schemaType.Value.Actions?.Intersect(DeniedActionsForFileType)
                    .ToList();
                if (deniedActions != null && deniedActions.Any())
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_FileActionsContainDeniedActions", schemaType.Key, string.Join(", ", deniedActions)));
                }
            }
        }

        /// <summary>
        /// Method aliases follow the general alias rules, and every method name must exist. A
        /// method with at least one BoundTo entry is checked as bound; any other is checked as
        /// unbound.
        /// </summary>
        private void ValidateMethods(IDictionary<string, MethodDefinition> methodDefinitions, IDictionary<string, TypeDefinition> typeDefinitions)
        {
            ValidateAliasesByGeneralRules(methodDefinitions.Keys);
            ValidateInnovatorMethodTypesCorrelation(methodDefinitions.Values);
            foreach (var methodDefinition in methodDefinitions)
            {
                if (methodDefinition.Value.BoundTo?.Any() == true)
                {
                    ValidateBoundMethod(methodDefinition.Key, methodDefinition.Value, typeDefinitions);
                }
                else
                {
                    ValidateUnboundMethod(methodDefinition.Key, methodDefinition.Value, typeDefinitions);
                }
            }
        }

        /// <summary>
        /// A null or empty id, or an ArgumentException from the method cache, marks a name unknown;
        /// all unknown names are reported in one error.
        /// </summary>
        private void ValidateInnovatorMethodTypesCorrelation(ICollection<MethodDefinition> methodDefinitions)
        {
            var methods = methodDefinitions.Select(method => method.MethodName).Distinct().ToList();
            var unknownMethods = new List<string>();
            foreach (var methodName in methods)
            {
                try
                {
                    var methodId = _cacheMethod.GetMethodIdByName(methodName);
                    if (string.IsNullOrEmpty(methodId))
                    {
                        unknownMethods.Add(methodName);
                    }
                }
                catch (ArgumentException)
                {
                    unknownMethods.Add(methodName);
                }
            }
            if (unknownMethods.Any())
            {
                throw new InvalidOperationException(
                    _errorLookup.Lookup("cws_CorrespondingInnovatorMethodNotFound", string.Join(", ", unknownMethods)));
            }
        }

        /// <summary>
        /// A bound method may take no parameters. Its bound types must be unique, ignoring case,
        /// and each needs a valid return type. Unknown bound types are gathered and reported only
        /// after the loop, while a return-type fault throws at once.
        /// </summary>
        private void ValidateBoundMethod(
            string methodAlias,
            MethodDefinition methodDefinition,
            IDictionary<string, TypeDefinition> typeDefinitions)
        {
            ICollection<string> specifiedBoundTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var unknownTypes = new List<string>();

            if (methodDefinition.Parameters.Count > 0)
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_BoundMethodWithParameters", methodAlias));
            }

            foreach (var bound in methodDefinition.BoundTo)
            {
                var boundType = bound.Type;

                if (specifiedBoundTypes.Contains(boundType))
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_BoundMethodTypesAreNotUnique", methodAlias));
                }
                specifiedBoundTypes.Add(boundType);

                ValidateMethodReturnType(methodAlias, bound.Return, typeDefinitions);

                if (!typeDefinitions.Keys.Contains(boundType, StringComparer.OrdinalIgnoreCase))
                {
                    unknownTypes.Add(boundType);
                }
            }

            if (unknownTypes.Count > 0)
            {
                throw new InvalidOperationException(
                    _errorLookup.Lookup("cws_BoundMethodTypesAreNotDefined", methodAlias, string.Join(", ", unknownTypes)));
            }
        }

        /// <summary>
        /// A missing return or an empty return type throws; otherwise the type must be allowed.
        /// </summary>
        private void ValidateMethodReturnType(
            string methodAlias,
            MethodTypeDefinition type,
            IDictionary<string, TypeDefinition> typeDefinitions)
        {
            if (string.IsNullOrEmpty(type?.Type))
            {
                throw new InvalidOperationException(_errorLookup.Lookup("cws_MethodNoReturnType", methodAlias));
            }

            CheckIfTypeAllowed(methodAlias, type, typeDefinitions, "cws_MethodIncorrectReturnType",
                methodAlias, type.Type);
        }
        
        /// <summary>
        /// A primitive type may not be a collection. Any other type must name a schema type alias,
        /// compared without case, and list aliases are not accepted. The caller supplies the error
        /// key and arguments used when the name is unknown.
        /// </summary>
        private void CheckIfTypeAllowed(
            string methodAlias,
            MethodTypeDefinition type,
            IDictionary<string, TypeDefinition> typeDefinitions,
            string unknownTypeErrorFormat,
            params object[] unknownTypeErrorParams)
        {
            if (type.Type.IsPrimitive())
            {
                if (type.IsCollection)
                {
                    throw new InvalidOperationException(_errorLookup.Lookup("cws_MethodNoPrimitiveTypeCollection", methodAlias));
                }
            }
            else if (!typeDefinitions.Keys.Contains(type.Type, StringComparer.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(_errorLookup.Lookup(unknownTypeErrorFormat, unknownTypeErrorParams));
            }
        }

        /// <summary>
        /// Every parameter must be non-null with a type that is allowed, and the return type is
        /// checked only after all parameters pass.
        /// </summary>
        private void ValidateUnboundMethod(
            string methodAlias,
            MethodDefinition methodDefinition,
            IDictionary<string, TypeDefinition> typeDefinitions)
        {
            foreach (var parameter in methodDefinition.Parameters)
            {
                var parameterType = parameter.Value?.Type;

                if (string.IsNullOrEmpty(parameterType))
                {
                    throw new InvalidOperationException(
                        _errorLookup.Lookup("cws_UnboundMethodNoParamType", methodAlias, parameter.Key));
                }
                
                CheckIfTypeAllowed(methodAlias, parameter.Value, typeDefinitions,
                    "cws_UnboundMethodIncorrectParamType", methodAlias, parameter.Key, parameterType);
            }

            ValidateMethodReturnType(methodAlias, methodDefinition.Return, typeDefinitions);
        }
    }
}
