/*
 * Turns a derived relationship's implementation query, given as AML, into a T-SQL SELECT that
 * returns departure rows in the shape DomainAccessSqlGenerator reads. GenerateSql loads the AML
 * into an item and parses it into a QueryDefinition. It then replaces the root query item's select
 * list with the departure columns and generates the SELECT. Finally it appends the relationship id
 * as dr_relationship_id and the deepest query item's id as destination_id.
 */
#region

using System.Collections.Generic;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MultiPartIdentifier = Microsoft.SqlServer.TransactSql.ScriptDom.MultiPartIdentifier;
using DerivedRelationshipSqlGenerator = Aras.Server.Core.AccessControl.DerivedRelationshipSqlGenerator;
using QueryItem = Aras.QueryBuilder.QueryItem;
using QueryItemProperty = Aras.QueryBuilder.QueryItemProperty;

#endregion

namespace Aras.Server.Core.AccessControl.Domain
{
    internal sealed class NonPersistingDerivedRelationshipSqlGenerator : INonPersistingDerivedRelationshipSqlGenerator
    {
        private readonly ICacheItemType _itemTypeCache;
        private readonly ICacheProperties _propertiesCache;
        private readonly IXProperties _xProperties;
        private readonly ICachePermissions _cachePermissions;
        private readonly IServerConnection _serverConnection;
        private readonly IErrorLookup _errorLookup;

        public NonPersistingDerivedRelationshipSqlGenerator(
            ICacheItemType itemTypeCache,
            ICacheProperties propertiesCache,
            IXProperties xProperties,
            ICachePermissions cachePermissions,
            IServerConnection serverConnection,
            IErrorLookup errorLookup)
        {            
            _itemTypeCache = itemTypeCache;
            _propertiesCache = propertiesCache;
            _xProperties = xProperties;
            _cachePermissions = cachePermissions;
            _serverConnection = serverConnection;
            _errorLookup = errorLookup;
        }

        public string GenerateSql(DerivedRelationshipInfo derivedRelationshipInfo)
        {
            var innovator = new Innovator(_serverConnection);
            Item implementationQueryItem = innovator.newItem(null);            
            // newItem(null) creates an item with no type, and loadAML then fills it from the
            // implementation query text.
            implementationQueryItem.loadAML(derivedRelationshipInfo.ImplementationQuery);

            // The parser and the SQL generator are built anew on each call from the injected
            // caches; nothing is kept between calls.
            IPropertiesProvider propertiesProvider = new MacPolicyPropertiesProvider(_propertiesCache, _xProperties, _cachePermissions);
            var queryDefinitionParser = new QueryDefinitionParser(propertiesProvider);
            QueryDefinition queryDefinition = queryDefinitionParser.Parse(implementationQueryItem);
            
            var derivedRelationshipSqlGenerator = new DerivedRelationshipSqlGenerator(_itemTypeCache, _propertiesCache, _errorLookup);
            // The leaf is found before the select list is rewritten. The root supplies the
            // departure columns, and the leaf's alias later qualifies destination_id.
            QueryItem currentQueryItem = FindChildQueryItemByRootQueryItemRecursively(queryDefinition.QueryItem);
            // Any select list from the AML is discarded. These six names match the departure
            // columns the DomainAccessSqlGenerator template reads, such as permission_id and
            // owned_by_id.
            queryDefinition.QueryItem.SelectProperties = new HashSet<QueryItemProperty>
            {
                new QueryItemProperty { Name = "id", QueryItem = queryDefinition.QueryItem },
                new QueryItemProperty { Name = "created_by_id", QueryItem = queryDefinition.QueryItem },
                new QueryItemProperty { Name = "managed_by_id", QueryItem = queryDefinition.QueryItem },
                new QueryItemProperty { Name = "owned_by_id", QueryItem = queryDefinition.QueryItem },
                new QueryItemProperty { Name = "team_id", QueryItem = queryDefinition.QueryItem },
                new QueryItemProperty { Name = "permission_id", QueryItem = queryDefinition.QueryItem }
            };
            SelectStatement generatedSelect = derivedRelationshipSqlGenerator.Generate(queryDefinition);

            // Adds derivedRelationshipInfo.Id as a string literal column named dr_relationship_id,
            // which the template joins to derivedRelationship.id.
            var selectScalarExpression = new SelectScalarExpression
            {
                ColumnName = new IdentifierOrValueExpression
                {
                    ValueExpression = new StringLiteral
                    {
                        Value = "dr_relationship_id"
                    }
                }
                ,
                Expression = new StringLiteral
                {
                    Value = derivedRelationshipInfo.Id
                }
            };

            // Adds [alias].[id] of the leaf query item as destination_id, which the template joins
            // to item.ID.
            var selectScalarExpression2 = new SelectScalarExpression
            {
                Expression = new ColumnReferenceExpression
                {
                    MultiPartIdentifier = new MultiPartIdentifier
                    {
                        Identifiers =
                        {
                            new Identifier
                            {
                                Value = currentQueryItem.Alias,
                                QuoteType = QuoteType.SquareBracket
                            },
                            new Identifier
                            {
                                Value = "id",
                                QuoteType = QuoteType.SquareBracket
                            }
                        }
                    }
                },
                ColumnName = new IdentifierOrValueExpression
                {
                    ValueExpression = new StringLiteral
                    {
                        Value = "destination_id"
                    }
                }
            };

            // The cast requires the generated query to be a single QuerySpecification; any other
            // query expression type throws InvalidCastException here.
            var querySpecification = (QuerySpecification)generatedSelect.QueryExpression;
            querySpecification.SelectElements.Add(selectScalarExpression);
            querySpecification.SelectElements.Add(selectScalarExpression2);

            string sql;
            // Sql100ScriptGenerator writes the modified tree, including the two appended columns,
            // out as T-SQL text.
            new Sql100ScriptGenerator().GenerateScript(generatedSelect, out sql);

            return sql;
        }

        /// <summary>
        /// Follows only the first outgoing reference at each level, because the loop returns on its
        /// first pass, and returns the item with no outgoing references. Example: if A references B
        /// and D, and B references C, the result is C; D is never visited.
        /// </summary>
        private static QueryItem FindChildQueryItemByRootQueryItemRecursively(QueryItem currentQueryItem)
        {
            foreach (QueryReference item in currentQueryItem.OutgoingReferences)
            {
                return FindChildQueryItemByRootQueryItemRecursively(item.ChildQueryItem);
            }

            return currentQueryItem;
        }
    }
}
