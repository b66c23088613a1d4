/*
 * Sets the implementation query of dr_Relationship items for the relationship families named by a
 * server event. Family ids come from the event argument. For each family element of a
 * non-persistent cached family, a trimmed copy of the family's query definition is built that
 * keeps only the path from the root down to the element's parent reference. Elements of persistent
 * families get an edit with no implementation query. All edits are gathered into one list and sent
 * in a single AML request at the end, so a validator exception thrown while building them stops
 * the method before any AML is applied.
 */
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Helpers;
using Aras.IOM;
using Aras.QueryBuilder;
using QueryItem = Aras.QueryBuilder.QueryItem;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.EventData;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using IGetItem = Aras.Server.Core.Abstractions.Internal.IGetItem;

namespace Aras.DerivedRelationships
{
    /// <exclude/>
    internal sealed class CreateImplementationQueryOnActivate : IInternalMethod
    {
        /// <summary>
        /// One shared instance is used to load the query definition copies, build the edit items
        /// and send the final AML.
        /// </summary>
        private readonly Innovator _innovator;
        private readonly IQuery<FindQueryDefinitionByIdQueryContext, Item> _findQueryDefinitionQuery;
        private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;
        private readonly ISystemPropertiesService _systemPropertiesService;
        private readonly IImplementationQueryValidator _validator;

        /// <summary> Create CreateImplementationQueryOnActivate method. </summary>
        /// <param name="iomConnection"> The connection. </param>
        /// <param name="cache"> The cache. </param>
        /// <param name="getItem"> The method of getting item. </param>
        /// <param name="propertiesCache"> The properties cache. </param>
        /// <param name="xProperties"> The x properties cache. </param>
        /// <param name="lifecycle"> The lifecycle cache. </param>
        /// <param name="guid"> The guid provider. </param>
        /// <param name="database"> The database service. </param>
        /// <param name="errorLookup"> The error lookup package, provides methods for retrieving error items. </param>
        /// <param name="itemTypeCache"> Items types cache service. </param>
        /// <param name="cachePermissions"> The cache permissions. </param>
        public CreateImplementationQueryOnActivate(
            IServerConnection iomConnection,
            ICache cache,
            IGetItem getItem,
            ICacheProperties propertiesCache,
            IXProperties xProperties,
            ICacheLifecycle lifecycle,
            IGuidModule guid,
            IDatabase database,
            IErrorLookup errorLookup,
            ICacheItemType itemTypeCache,
            ICachePermissions cachePermissions)
            : this(
                iomConnection,
                IomFactory.CreateInnovator(iomConnection),
                cache,
                getItem,
                propertiesCache,
                xProperties,
                lifecycle,
                guid,
                database,
                errorLookup,
                itemTypeCache,
                cachePermissions)
        { }

        /// <summary>
        /// This constructor lets a single Innovator, created once by the public constructor, be
        /// shared by the query-definition lookup, the cache helper and this method.
        /// </summary>
        private CreateImplementationQueryOnActivate(
            IServerConnection iomConnection,
            Innovator innovator,
            ICache cache,
            IGetItem getItem,
            ICacheProperties propertiesCache,
            IXProperties xProperties,
            ICacheLifecycle lifecycle,
            IGuidModule guid,
            IDatabase database,
            IErrorLookup errorLookup,
            ICacheItemType itemTypeCache,
            ICachePermissions cachePermissions)
            : this(
                innovator,
                new FindQueryDefinitionByIdQuery(innovator),
                new RelationshipFamilyInfoAggregator(new CacheRelationshipFamily(cache, database), new RelationshipFamilyEventHandlerCache(cache, database), lifecycle, new QueryDefinitionCacheHelper(cache, innovator, getItem, propertiesCache, guid, xProperties, errorLookup), new QueryItemCache(cache, database), new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))),
                new QueryDefinitionSystemPropertiesService(),
                new ImplementationQueryValidator(
                    errorLookup,
                    new NonPersistingDerivedRelationshipSqlGenerator(itemTypeCache, propertiesCache, xProperties, cachePermissions, iomConnection, errorLookup),
                    itemTypeCache))
        { }

        /// <exclude/>
        public CreateImplementationQueryOnActivate(
            Innovator innovator,
            IQuery<FindQueryDefinitionByIdQueryContext, Item> findQueryDefinitionQuery,
            IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            ISystemPropertiesService systemPropertiesService,
            IImplementationQueryValidator validator)
        {
            _innovator = innovator;
            _findQueryDefinitionQuery = findQueryDefinitionQuery;
            _relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
            _systemPropertiesService = systemPropertiesService;
            _validator = validator;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // The ids are kept as a list so the Contains filters below can test each cached family
            // against it. An event that carries no ids matches no family, so no AML call is made.
            var relationshipFamilyIds = GetRelationshipFamilyIds(eventData);
            var relationshipItems = new List<Item>();
            // Non-persistent families are processed first, so their edits come before the
            // persistent ones in the AML batch.
            var relationshipFamilies = _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.NonPersistent)
                .Where(r => relationshipFamilyIds.Contains(r.Id));
            ProcessNonPersistentDrf(relationshipFamilies, relationshipItems);

            relationshipFamilies = _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent)
                .Where(r => relationshipFamilyIds.Contains(r.Id));

            foreach (var rf in relationshipFamilies)
            {
                // No implementation query argument is passed here, so GetUpdateDefinition writes
                // null to implementation_query for every element of a persistent family.
                var relationshipUpdateItems = rf.FamilyElements.Select(e => GetUpdateDefinition(e.Relationship.Id));
                relationshipItems.AddRange(relationshipUpdateItems);
            }

            UpdateDrRelationships(relationshipItems);
        }

        /// <summary>
        /// Reuse is checked for every matched family, even one without elements. The node map and
        /// the query definition item are fetched once per family and shared by all of its elements.
        /// </summary>
        private void ProcessNonPersistentDrf(IEnumerable<RelationshipFamily> relationshipFamilies, ICollection<Item> relationshipItems)
        {
            foreach (var relationshipFamily in relationshipFamilies)
            {
                _validator.ThrowExceptionIfContainsReuse(relationshipFamily.QueryDefinition.QueryItem);
                if (relationshipFamily.FamilyElements.Any())
                {
                    var nodes = new Dictionary<string, QueryItem>();
                    FlattenNodes(relationshipFamily.QueryDefinition.QueryItem, nodes);
                    var queryDefinitionItem = GetQueryDefinitionItem(relationshipFamily.QueryDefinition.Id);
                    foreach (var familyElement in relationshipFamily.FamilyElements)
                    {
                        // Only the first element query item is consulted, and First throws
                        // InvalidOperationException if the element has none.
                        var parentQueryReferenceRefId = familyElement.FamilyElementQueryItems.First().ParentQueryReferenceRefId;
                        // A fresh copy is loaded from the XML for each element because
                        // CreateImplementationQuery removes relationships from the item it
                        // receives. Reusing one item would carry one element's pruning into the
                        // next.
                        var queryDefinitionNode = _innovator.newItem();
                        queryDefinitionNode.loadAML(queryDefinitionItem.node.OuterXml);
                        var implementationQuery = CreateImplementationQuery(queryDefinitionNode, nodes, parentQueryReferenceRefId);
                        var drRelationshipId = familyElement.Relationship.Id;
                        // The implementation query is null when the parent reference RefId is
                        // missing from the node map. It is passed as is to both the validator and
                        // the edit.
                        _validator.ThrowExceptionWhenDataTypesAreInvalid(drRelationshipId, implementationQuery);
                        var relationshipItem = GetUpdateDefinition(drRelationshipId, implementationQuery);
                        relationshipItems.Add(relationshipItem);
                    }
                }
            }
        }

        /// <summary>
        /// Empty input returns without contacting the server. Otherwise each item's string form is
        /// joined with CRLF inside one AML root and applied in a single call. An error result is
        /// rethrown as InnovatorServerException carrying the response document.
        /// </summary>
        private void UpdateDrRelationships(IReadOnlyCollection<Item> relationshipItems)
        {
            if (!relationshipItems.Any())
            {
                return;
            }

            var aml = string.Format(CultureInfo.InvariantCulture, "<AML>{0}</AML>", string.Join("\r\n", relationshipItems));
            var result = _innovator.applyAML(aml);
            if (result.isError())
            {
                throw new InnovatorServerException(result.dom);
            }
        }

        private static List<string> GetRelationshipFamilyIds(object eventData)
        {
            // The arms are tried in order: any IEventArgs supplies its IdList, and an
            // OnAfterUpdateEventArgs supplies its NewItemsIds. Anything else is cast to
            // OnAfterPromoteEventArgs, and that cast throws InvalidCastException for any other
            // type.
            return eventData switch
            {
                // activation ID's
                IEventArgs activationEventObject =>
                    activationEventObject.IdList.ToList(),
                // promotion ID's
                OnAfterUpdateEventArgs promoteEventObject =>
                    promoteEventObject.NewItemsIds.ToList(),
                // activation ID's from onMigration
                _ => ((OnAfterPromoteEventArgs)eventData).ItemTransitions
                    .Select(x => new { x.Key, x.Value })
                    .Where(x => IsPromotedFromPreliminaryToPersisting(x.Value))
                    .Select(x => x.Key)
                    .ToList()
            };
        }

        private Item GetQueryDefinitionItem(string queryDefinitionId)
        {
            var context = new FindQueryDefinitionByIdQueryContext(queryDefinitionId);
            return _findQueryDefinitionQuery.Ask(context);
        }

        /// <summary>
        /// Returns null if the reference RefId is not in the map. Otherwise it finds the child item
        /// under that reference and gathers its path to the root. Every relationship of the query
        /// definition whose ref_id, or child_ref_id when ref_id is null, is off that path is
        /// removed, then system properties are cleaned and the pruned XML is returned. Example:
        /// with A -R1-&gt; B -R2-&gt; C and A -R3-&gt; D, RefId R2 keeps A, R1, B, R2 and C and
        /// drops R3 and D.
        /// </summary>
        private string CreateImplementationQuery(Item queryDefinitionItem, IReadOnlyDictionary<string, QueryItem> nodes, string parentQueryReferenceRefId)
        {
            if (!nodes.TryGetValue(parentQueryReferenceRefId, out var queryItem))
            {
                return null;
            }

            var visitedIds = GetPathRefIds(queryItem);
            var relationshipItems = queryDefinitionItem.getRelationships().Enumerate().ToList();
            var relationshipsItem = queryDefinitionItem.getRelationships();
            // The relationships were copied into a list first, so removing items from
            // relationshipsItem does not disturb this loop.
            relationshipItems.ForEach(r =>
            {
                var refId = r.getProperty("ref_id") ?? r.getProperty("child_ref_id");
                if (!visitedIds.Contains(refId))
                {
                    relationshipsItem.removeItem(r);
                }
            });

            _systemPropertiesService.CleanupSystemProperties(queryDefinitionItem);
            return queryDefinitionItem.node.OuterXml;
        }

        /// <summary>
        /// Builds a dr_Relationship edit for the given id. implementation_query is set to whatever
        /// is passed, which is null by default.
        /// </summary>
        private Item GetUpdateDefinition(string relationshipId, string implementationQuery = null)
        {
            var item = _innovator.newItem("dr_Relationship", "edit");
            item.setID(relationshipId);
            item.setProperty("implementation_query", implementationQuery);
            return item;
        }

        /// <summary>
        /// Returns true only for a transition from Persisting to Active.
        /// </summary>
        private static bool IsPromotedFromPreliminaryToPersisting(LifeCycleTransitionInfo transition) =>
            transition.FromState.Name == RelationshipFamilyLifeCycleState.Persisting &&
            transition.ToState.Name == RelationshipFamilyLifeCycleState.Active;

        /// <summary>
        /// Walks upward from the given query item, adding each item's RefId and then the RefId of
        /// the reference that leads to it. For the chain A -R1-&gt; B -R2-&gt; C started at C, the
        /// result is C, R2, B, R1, A.
        /// </summary>
        private static IEnumerable<string> GetPathRefIds(QueryItem fromItem)
        {
            var visitedIds = new List<string>();
            while (true)
            {
                // visit query item
                visitedIds.Add(fromItem.RefId);

                // get parent, take first reference in case we have reuse, if we have reuse behavior is unknown
                var queryReference = fromItem.IncomingReferences.FirstOrDefault();
                // A query item with no incoming reference is the root, so the walk ends there and
                // the collected ids are returned.
                if (queryReference is null)
                {
                    return visitedIds;
                }

                // visit reference, update current item
                visitedIds.Add(queryReference.RefId);
                fromItem = queryReference.ParentQueryItem;
            }
        }

        /// <summary>
        /// A depth-first walk that maps each outgoing reference's RefId to the child item it points
        /// at; the starting item gets no entry of its own. Dictionary.Add throws ArgumentException
        /// if the same reference RefId is met twice.
        /// </summary>
        private static void FlattenNodes(QueryItem queryItem, IDictionary<string, QueryItem> visited)
        {
            foreach (var queryReference in queryItem.OutgoingReferences)
            {
                visited.Add(queryReference.RefId, queryReference.ChildQueryItem);
                FlattenNodes(queryReference.ChildQueryItem, visited);
            }
        }
    }
}
