/*
 * Builds the OData EDM model for one configurable web service from a SchemaDefinition. The service
 * name serves as both the entity container name and the schema namespace. BuildEdmModel runs its
 * mapping passes in a fixed order, because later passes look up, by name, elements that earlier
 * passes added. Lists become enum types, schema types become entity types and entity sets, and
 * properties and relationships become structural, enum or navigation properties. Multi-value lists
 * become enum collections, and schema methods become bound or unbound actions. Three fixed vault
 * actions are then added in a separate "Vault" namespace. Name lookups ignore case and return null
 * when nothing matches.
 */
using Microsoft.AspNetCore.OData.Edm;
using Microsoft.OData.Edm;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.ConfigurableWebServices
{
    internal class EdmModelBuilder : IEdmModelBuilder
    {
        private const string VaultNamespace = "Vault";
        public IEdmModel BuildEdmModel(SchemaDefinition schemaDefinition, string wsName)
        {
            var edmModel = new EdmModel();

            // The container has to exist first, because GetEdmNamespace reads the namespace from
            // it and every later pass relies on that.
            edmModel.AddElement(new EdmEntityContainer(wsName, wsName));

            // MapLists must run before MapListProperties and MapMultiValueLists, since those
            // resolve enum types with GetEnumType. MapBaseProperties must run before the item,
            // relationship and method passes, since they resolve entity types and sets it creates.
            MapLists(schemaDefinition, edmModel);
            MapBaseProperties(schemaDefinition, edmModel);
            MapItemProperties(schemaDefinition, edmModel);
            MapListProperties(schemaDefinition, edmModel);
            MapRelationships(schemaDefinition, edmModel);
            MapMultiValueLists(schemaDefinition, edmModel);
            MapServerMethods(schemaDefinition, edmModel);

            AddVaultOperations(edmModel);

            return edmModel;
        }

        private static void MapBaseProperties(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (typeName, typeDefinition) in schemaDefinition.Types)
            {
                // Types whose ItemType is "File" are declared with hasStream set, which makes them
                // media entities whose content is a stream.
                var hasStream = typeDefinition.ItemType == "File";
                var entityType = edmModel.AddEntityType(GetEdmNamespace(edmModel), typeName, null, false, false, hasStream);
                AddBaseProperties(entityType, typeDefinition.Properties);
                // An entity set is created only if the type's actions include "get" or "getlist".
                // Without one, the type is reachable only through navigation properties, and
                // MapItemProperties adds no navigation binding for it.
                if (IsGetActionsAllowed(typeDefinition))
                {
                    GetEntityContainer(edmModel).AddEntitySet(typeName, entityType);
                }
            }
        }

        private static void MapItemProperties(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (typeName, typeDefinition) in schemaDefinition.Types)
            {
                foreach (var (propName, propDefinition) in typeDefinition.Properties)
                {
                    // A property whose type is neither primitive nor a list name is treated as a
                    // reference to another entity type. A required reference gets multiplicity
                    // One, and an optional one gets ZeroOrOne.
                    if (!InnovatorPropertyTypesConverter.IsPrimitive(propDefinition.Type) && !IsListType(schemaDefinition, propDefinition.Type))
                    {
                        var entityType = GetEntityType(edmModel, typeName);
                        var propertyEntityType = GetEntityType(edmModel, propDefinition.Type);
                        var navigationProperty = entityType.AddUnidirectionalNavigation(
                        new EdmNavigationPropertyInfo()
                        {
                            Name = propName,
                            ContainsTarget = false,
                            Target = propertyEntityType,
                            TargetMultiplicity = propDefinition.IsRequired ? EdmMultiplicity.One : EdmMultiplicity.ZeroOrOne
                        });

                        var entitySet = GetEntitySet(edmModel, typeName);
                        var propertyEntitySet = GetEntitySet(edmModel, propDefinition.Type);

                        // A navigation target is bound only when both types have entity sets,
                        // which means both allow get or getlist.
                        if (entitySet != null && propertyEntitySet != null)
                        {
                            entitySet.AddNavigationTarget(navigationProperty, propertyEntitySet);
                        }
                    }
                }
            }
        }

        private static void MapRelationships(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (typeName, typeDefinition) in schemaDefinition.Types)
            {
                foreach (var (relationshipName, relationshipDefinition) in typeDefinition.Relationships)
                {
                    var entityType = GetEntityType(edmModel, typeName);
                    var relationshipEntityType = GetEntityType(edmModel, relationshipDefinition.Type);
                    // Relationships are always to-many navigations. Unlike item properties, they
                    // get no entity-set binding here.
                    entityType.AddUnidirectionalNavigation(
                        new EdmNavigationPropertyInfo()
                        {
                            Name = relationshipName,
                            ContainsTarget = false,
                            Target = relationshipEntityType,
                            TargetMultiplicity = EdmMultiplicity.Many
                        });
                }
            }
        }

        private static void AddBaseProperties(EdmEntityType entityType, IDictionary<string, PropertyDefinition> propertyDefinitions)
        {
            foreach (var (propName, propDefinition) in propertyDefinitions)
            {
                if (InnovatorPropertyTypesConverter.IsPrimitive(propDefinition.Type))
                {
                    // A primitive type is converted in two steps: first to a primitive kind, then
                    // to an EDM kind. The property is nullable exactly when it is not required.
                    var propType = InnovatorToEdmPropertyTypeMapper.Map(InnovatorPropertyTypesConverter.ConvertPrimitive(propDefinition.Type));
                    var property = entityType.AddStructuralProperty(propName, propType, !propDefinition.IsRequired);
                    // Only a property named exactly "id" becomes the key, and the comparison is
                    // case-sensitive. A type with no such property gets no key.
                    var v = propName.Equals("id", System.StringComparison.Ordinal);

                    if (v)
                    {
                        entityType.AddKeys(property);
                    }
                }
            }
        }

        private static void MapListProperties(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (typeName, typeDefinition) in schemaDefinition.Types)
            {
                var entityType = GetEntityType(edmModel, typeName);
                foreach (var (propName, propDefinition) in typeDefinition.Properties)
                {
                    // A property whose type names a schema list becomes an enum-typed property,
                    // which is nullable unless the property is required.
                    if (IsListType(schemaDefinition, propDefinition.Type))
                    {
                        var edmEnumType = GetEnumType(edmModel, propDefinition.Type);
                        entityType.AddStructuralProperty(propName, new EdmEnumTypeReference(edmEnumType, !propDefinition.IsRequired));
                    }
                }
            }
        }

        private static void MapMultiValueLists(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (typeName, typeDefinition) in schemaDefinition.Types)
            {
                foreach (var (mvlName, mvlDefinition) in typeDefinition.MultiValueLists)
                {
                    var entityType = GetEntityType(edmModel, typeName);
                    var edmEnumType = GetEnumType(edmModel, mvlDefinition.Type);
                    // Each multi-value list becomes a collection of non-nullable enum values,
                    // using the enum type that MapLists created for that list.
                    entityType.AddStructuralProperty(
                        mvlName,
                        new EdmCollectionTypeReference(new EdmCollectionType(new EdmEnumTypeReference(edmEnumType, false))));
                }
            }
        }

        private static void MapLists(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (listName, listDefinition) in schemaDefinition.Lists)
            {
                var edmEnumType = new EdmEnumType(GetEdmNamespace(edmModel), listName);
                // Enum member values are positions in the list. For example, values
                // ["Open","Closed"] give Open=0 and Closed=1, so reordering a list changes the
                // numbers clients see.
                for (int i = 0; i < listDefinition.Values.Count; i++)
                {
                    var memberName = listDefinition.Values[i];
                    edmEnumType.AddMember(new EdmEnumMember(edmEnumType, memberName, new EdmEnumMemberValue(i)));
                }

                edmModel.AddElement(edmEnumType);
            }
        }
        private static void MapServerMethods(SchemaDefinition schemaDefinition, EdmModel edmModel)
        {
            foreach (var (actionName, actionDefinition) in schemaDefinition.Methods)
            {
                // With BoundTo set, one bound action is added per binding entry, each taking its
                // return type from that entry; the method-level Return is not used. Otherwise a
                // single unbound action and a matching action import are added.
                if (actionDefinition.BoundTo != null)
                {
                    foreach (var boundedType in actionDefinition.BoundTo)
                    {
                        AddBoundAction(actionName, boundedType, actionDefinition.Parameters, edmModel);
                    }
                }
                else
                {
                    AddUnboundAction(actionName, actionDefinition.Return, actionDefinition.Parameters, edmModel);
                }
            }
        }

        private static void AddVaultOperations(EdmModel edmModel)
        {
            AddBeginTransaction(edmModel);
            AddCommitTransaction(edmModel);
            AddRollbackTransaction(edmModel);
        }

        private static void AddBeginTransaction(EdmModel edmModel)
        {
            // These three non-nullable string fields match the JSON that CwsVaultOperations builds
            // for a begun transaction.
            var transactionInfo = new EdmComplexType(VaultNamespace, "TransactionInfo");
            transactionInfo.AddStructuralProperty("transaction_id", EdmPrimitiveTypeKind.String, false);
            transactionInfo.AddStructuralProperty("vault_id", EdmPrimitiveTypeKind.String, false);
            transactionInfo.AddStructuralProperty("vault_url", EdmPrimitiveTypeKind.String, false);
            edmModel.AddElement(transactionInfo);

            // The action import names must equal the identifiers that
            // CwsVaultOperations.ProcessVaultOperation switches on. The vault actions use the
            // "Vault" namespace, not the service namespace.
            var beginTransactionAction = new EdmAction(VaultNamespace, "VaultBeginTransaction", new EdmComplexTypeReference(transactionInfo, false), false, null);
            edmModel.AddElement(beginTransactionAction);
            GetEntityContainer(edmModel).AddActionImport("VaultBeginTransaction", beginTransactionAction);
        }

        private static void AddCommitTransaction(EdmModel edmModel)
        {
            // Files need id and name, which are non-nullable, while content_type may be null.
            var file = new EdmComplexType(VaultNamespace, "File");
            file.AddStructuralProperty("id", EdmPrimitiveTypeKind.String, false);
            file.AddStructuralProperty("name", EdmPrimitiveTypeKind.String, false);
            file.AddStructuralProperty("content_type", EdmPrimitiveTypeKind.String, true);
            edmModel.AddElement(file);

            // A null return type declares an action that returns nothing, which fits the empty 204
            // reply on success.
            var commitTransactionAction = new EdmAction(VaultNamespace, "VaultCommitTransaction", null, false, null);
            var edmStringType = EdmCoreModel.Instance.GetPrimitiveType(EdmPrimitiveTypeKind.String);
            commitTransactionAction.AddParameter("transaction_id", new EdmStringTypeReference(edmStringType, false));

            var collectionParameter = new EdmCollectionTypeReference(new EdmCollectionType(new EdmComplexTypeReference(file, false)));
            commitTransactionAction.AddParameter("Files", collectionParameter);

            edmModel.AddElement(commitTransactionAction);
            GetEntityContainer(edmModel).AddActionImport("VaultCommitTransaction", commitTransactionAction);
        }

        private static void AddRollbackTransaction(EdmModel edmModel)
        {
            // Rollback declares only a non-nullable transaction_id parameter.
            var rollbackTransactionAction = new EdmAction(VaultNamespace, "VaultRollbackTransaction", null, false, null);
            var edmStringType = EdmCoreModel.Instance.GetPrimitiveType(EdmPrimitiveTypeKind.String);
            rollbackTransactionAction.AddParameter("transaction_id", new EdmStringTypeReference(edmStringType, false));
            edmModel.AddElement(rollbackTransactionAction);
            GetEntityContainer(edmModel).AddActionImport("VaultRollbackTransaction", rollbackTransactionAction);
        }

        private static void AddBoundAction(string actionName, BoundDefinition boundTo, IDictionary<string, MethodTypeDefinition> parameters, EdmModel edmModel)
        {
            var returnType = GetMethodDefinitionEdmType(boundTo.Return, edmModel);
            // The action is marked bound. AddActionParameters adds the binding parameter first, as
            // OData requires for bound actions. Bound actions get no action import.
            var action = new EdmAction(GetEdmNamespace(edmModel), actionName, returnType, true, null);
            AddActionParameters(action, parameters, edmModel, boundTo);

            edmModel.AddElement(action);
        }

        private static void AddUnboundAction(string actionName, MethodTypeDefinition returnDefinition, IDictionary<string, MethodTypeDefinition> parameters, EdmModel edmModel)
        {
            var returnType = GetMethodDefinitionEdmType(returnDefinition, edmModel);
            var action = new EdmAction(GetEdmNamespace(edmModel), actionName, returnType, false, null);
            AddActionParameters(action, parameters, edmModel);

            edmModel.AddElement(action);
            GetEntityContainer(edmModel).AddActionImport(actionName, action);
        }

        /// <summary>
        /// A null definition gives a null type, meaning no return value. A name matching an entity
        /// type gives a nullable entity reference, wrapped in a collection if IsCollection is set.
        /// Any other name is treated as a primitive type and made nullable, and IsCollection is
        /// ignored in that case.
        /// </summary>
        private static IEdmTypeReference GetMethodDefinitionEdmType(MethodTypeDefinition methodType, EdmModel edmModel)
        {
            if (methodType == null)
            {
                return null;
            }

            var entityType = GetEntityType(edmModel, methodType.Type);
            if (entityType != null)
            {
                IEdmTypeReference returnTypeRef = new EdmEntityTypeReference(entityType, true);
                if (methodType.IsCollection)
                {
                    returnTypeRef = new EdmCollectionTypeReference(new EdmCollectionType(returnTypeRef));
                }

                return returnTypeRef;
            }

            var edmType = InnovatorToEdmPropertyTypeMapper.Map(InnovatorPropertyTypesConverter.ConvertPrimitive(methodType.Type));
            return EdmCoreModel.Instance.GetPrimitive(edmType, true);
        }

        private static void AddActionParameters(EdmAction action, IDictionary<string, MethodTypeDefinition> parameters, EdmModel edmModel, BoundDefinition boundTo = null)
        {
            // The binding parameter is named after the bound type itself. For example, binding to
            // "Part" with IsCollection set adds a first parameter "Part" of type Collection(Part).
            if (boundTo != null)
            {
                var type = GetMethodDefinitionEdmType(new MethodTypeDefinition { Type = boundTo.Type, IsCollection = boundTo.IsCollection }, edmModel);
                action.AddParameter(boundTo.Type, type);
            }

            foreach (var (paramType, paramDefinition) in parameters)
            {
                var type = GetMethodDefinitionEdmType(paramDefinition, edmModel);
                action.AddParameter(paramType, type);
            }
        }

        private static bool IsGetActionsAllowed(TypeDefinition typeDefinition)
        {
            return typeDefinition.Actions != null && (typeDefinition.Actions.Contains("get") || typeDefinition.Actions.Contains("getlist"));
        }

        private static EdmEntityType GetEntityType(EdmModel edmModel, string typeName)
        {
            // The first entity type whose name matches, ignoring case, is returned; null is
            // returned when none matches.
            return edmModel.SchemaElements.OfType<EdmEntityType>().FirstOrDefault(type => type.Name.Equals(typeName, System.StringComparison.OrdinalIgnoreCase));
        }

        private static EdmEntitySet GetEntitySet(EdmModel edmModel, string typeName)
        {
            // Searches only the model's entity container, so types without an entity set give null
            // here.
            return edmModel.EntityContainer.Elements.OfType<EdmEntitySet>().FirstOrDefault(type => type.Name.Equals(typeName, System.StringComparison.OrdinalIgnoreCase));
        }

        private static EdmEntityContainer GetEntityContainer(EdmModel edmModel)
        {
            return edmModel.EntityContainer as EdmEntityContainer;
        }

        private static string GetEdmNamespace(EdmModel edmModel)
        {
            return GetEntityContainer(edmModel).Namespace;
        }

        private static IEdmEnumType GetEnumType(EdmModel edmModel, string typeName)
        {
            return edmModel.SchemaElements.OfType<IEdmEnumType>().FirstOrDefault(type => type.Name.Equals(typeName, System.StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsListType(SchemaDefinition schemaDefinition, string typeName)
        {
            // Checks the schema's list names rather than the EDM model, so it gives the same
            // answer before or after MapLists runs.
            return schemaDefinition.Lists.ContainsKey(typeName);
        }
    }
}
