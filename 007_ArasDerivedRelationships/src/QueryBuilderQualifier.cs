/*
 * Maps query items in the query definitions of derived-relationship families to the derived
 * relationships they stand for. It also builds filtered query definitions that start from given
 * item ids. The families come from a Lazy that is read on every call. The two id dictionaries and
 * the departure set are filled together, once, on the first call to GetQueryItemId,
 * GetDerivedRelationshipId or IsDeparture. Departure queries are root-only copies that select just
 * "id". Successor and predecessor queries come from QueryBuilderPath, using a filter built from
 * those lookups. Each built query limits its root item to the start ids, ANDed with any existing
 * condition.
 */
using System.Globalization;
using System.Text;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using QueryItem = Aras.QueryBuilder.QueryItem;

namespace Aras.DerivedRelationships
{
    internal class QueryBuilderQualifier : IQueryBuilderQualifier
    {
        /// <summary>
        /// Every public method reads this through Value. GetItemTypeId, GetQueryItemIds and the
        /// query-definition builders rescan the families on each call instead of using the
        /// dictionaries.
        /// </summary>
        private readonly Lazy<IEnumerable<RelationshipFamily>> _relationshipFamilies;

        /// <summary>
        /// Key: (string) Query Item Id,
        /// Value: (string) Derived Relationship Id.
        /// <br/>Startup time of creating: O(n^2), where n = quantity of Query Items.
        /// <br/>Length of Key-Value pairs strongly equals to quantity of Derived Relationships.
        /// </summary>
        private readonly Dictionary<string, string> _derivedRelationshipIdByQueryItemId;

        /// <summary>
        /// Key: (string) Derived Relationship Id,
        /// Value: (string) Query Item Id.
        /// <br/>Startup time of creating: O(n^2), where n = quantity of Query Items.
        /// <br/>Length of Key-Value pairs strongly equals to quantity of Derived Relationships.
        /// </summary>
        private readonly Dictionary<string, string> _queryItemIdByDerivedRelationshipId;

        /// <summary>
        /// Uncached.
        /// <br/>Startup time of creating: O(n), where n = quantity of distinct Query Item Ids.
        /// <br/>These Query Items are 'Departures' in Family Children to Parent relations.
        /// </summary>
        private readonly HashSet<string> _departureQueryItemIds;

        /// <param name="relationshipFamilies">Assumes items are cached.</param>
        internal QueryBuilderQualifier(Lazy<IEnumerable<RelationshipFamily>> relationshipFamilies)
        {
            _relationshipFamilies = relationshipFamilies;

            // All three start empty. PopulateDictionariesIfNeed fills them together, and it runs
            // only while the derived relationship dictionary is still empty.
            _derivedRelationshipIdByQueryItemId = new Dictionary<string, string>();
            _queryItemIdByDerivedRelationshipId = new Dictionary<string, string>();
            _departureQueryItemIds = new HashSet<string>();
        }

        /// <summary>
        /// Reverse of GetDerivedRelationshipId: returns the query item id resolved for the given
        /// derived relationship, or null when no family element has that relationship. A null
        /// argument makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public string GetQueryItemId(string drRelationshipId)
        {
            PopulateDictionariesIfNeed();

            if (!_queryItemIdByDerivedRelationshipId.ContainsKey(drRelationshipId))
            {
                return null;
            }

            return _queryItemIdByDerivedRelationshipId[drRelationshipId]; // O(1)
        }

        /// <summary>
        /// Flattens the query items of all families into a RefId to Id dictionary, rebuilt on every
        /// call. ToDictionary throws ArgumentException if two query items share a RefId, even
        /// across different families.
        /// </summary>
        public Dictionary<string, string> GetQueryItemIdByQueryItemRefId()
        {
            return _relationshipFamilies.Value
                .SelectMany(rf => rf.QueryItems)
                .ToDictionary(qi => qi.RefId, qi => qi.Id);
        }

        #region Private Methods
        /// <summary>
        /// For each family element, it takes the parent query reference RefId from the element's
        /// first query item. It finds that reference in a family's query tree and maps the
        /// reference's child query item id to the element's relationship id, in both directions.
        /// Example: root A has reference R1 to child B, and the element's first query item has
        /// ParentQueryReferenceRefId "R1". B's id is then paired with the element's
        /// Relationship.Id.
        /// </summary>
        private void PopulateDictionariesIfNeed()
        {
            // If families exist but none has family elements, the dictionary stays empty and this
            // whole pass repeats on every lookup. The repeat only re-adds the same root ids to the
            // set.
            bool notNeed = !_relationshipFamilies.Value.Any() || _derivedRelationshipIdByQueryItemId.Any();
            if (notNeed)
            {
                return;
            }

            var queryItemIdByQueryItemRefId = GetQueryItemIdByQueryItemRefId();

            // O(N)
            foreach (var relationshipFamily in _relationshipFamilies.Value)
            {
                var rootQueryItemRefId = relationshipFamily.QueryDefinition.QueryItem.RefId;
                // Each family's root query item is recorded as a departure. Its RefId is turned
                // into an id through the flattened map, which throws KeyNotFoundException if the
                // root is missing from every family's QueryItems.
                _departureQueryItemIds.Add(queryItemIdByQueryItemRefId[rootQueryItemRefId]);

                // O(N^2) strongly equals Derived Relationship quantity.
                foreach (var familyElement in relationshipFamily.FamilyElements)
                {
                    // Guards the First call below; an element with no query items stops the whole
                    // population.
                    if (!familyElement.FamilyElementQueryItems.Any())
                    {
                        throw new InvalidOperationException(
                            "Unexpected empty query items set for family element with id=" + familyElement.Id);
                    }

                    string parentQueryReferenceRefId;
                    try
                    {
                        // Only the first query item of the element is consulted.
                        parentQueryReferenceRefId = familyElement.FamilyElementQueryItems.First().ParentQueryReferenceRefId;
                    }
                    catch (InvalidOperationException ex)
                    {
                        StringBuilder message = new StringBuilder();
                        message.AppendLine(CultureInfo.InvariantCulture, $"original message :{ex.Message}");
                        message.AppendLine("Debug message :");
                        FetchFamilyElementDebugInfo(familyElement, message);
                        throw new InvalidOperationException(message.ToString(), ex);
                    }

                    string queryItemIdOfDerivedRelationship = null;

                    // Searches every family in order, including the current one. The first family
                    // whose tree contains a reference with that RefId supplies the child item, and
                    // the break ignores later families that may also contain it.
                    foreach (var relationshipFamily2 in _relationshipFamilies.Value)
                    {
                        string queryItemRefId = null;
                        // Each family gets a fresh visited set, so items seen while walking one
                        // tree do not hide the same RefIds in the next tree.
                        FindQueryItemRefIdRecursively(relationshipFamily2.QueryDefinition.QueryItem,
                            parentQueryReferenceRefId, ref queryItemRefId, new HashSet<string>());
                        if (!string.IsNullOrEmpty(queryItemRefId))
                        {
                            try
                            {
                                // The RefId found in the tree must also appear in this family's
                                // QueryItems list. Otherwise First throws, and the rethrown
                                // message lists the family's contents and both RefIds.
                                queryItemIdOfDerivedRelationship = relationshipFamily2.QueryItems
                                    .First(item => item.RefId == queryItemRefId)
                                    .Id;
                            }
                            catch (InvalidOperationException ex)
                            {
                                StringBuilder message = new StringBuilder();
                                message.AppendLine(CultureInfo.InvariantCulture,
                                    $"original message :{ex.Message}");
                                message.AppendLine("Debug message :");
                                message.AppendLine("QueryItem not found, relationshipFamily2:");
                                FetchRelationshipFamilyDebugInfo(relationshipFamily2, message);
                                message.AppendLine(
                                    CultureInfo.InvariantCulture,
                                    $"When queryItemRefId : {queryItemRefId}");
                                message.AppendLine("-----");
                                message.AppendLine(
                                    CultureInfo.InvariantCulture,
                                    $"When parentQueryReferenceRefId : {parentQueryReferenceRefId}");
                                throw new InvalidOperationException(message.ToString(), ex);
                            }
                            break;
                        }
                    }

                    // Reached when no family's tree has an outgoing reference with that RefId.
                    if (string.IsNullOrEmpty(queryItemIdOfDerivedRelationship))
                    {
                        throw new InvalidOperationException("Cannot find query item id for parent query reference ref id: " + parentQueryReferenceRefId);
                    }

                    // Add throws ArgumentException on a repeated key. So no two family elements
                    // may resolve to the same query item id, and no relationship id may be used by
                    // two family elements.
                    _derivedRelationshipIdByQueryItemId.Add(queryItemIdOfDerivedRelationship, familyElement.Relationship.Id);
                    _queryItemIdByDerivedRelationshipId.Add(familyElement.Relationship.Id, queryItemIdOfDerivedRelationship);
                }
            }
        }

        /// <summary>
        /// Appends the family's name, id, state, root query item, family elements and query items
        /// to message for the exception text. Null-conditional operators let it print state, query
        /// definition, root item and list entries that are null.
        /// </summary>
        private static void FetchRelationshipFamilyDebugInfo(
            RelationshipFamily relationshipFamily,
            StringBuilder message)
        {
            message.AppendLine(CultureInfo.InvariantCulture, $"Name:{relationshipFamily.Name}");
            message.AppendLine(CultureInfo.InvariantCulture, $"Id:{relationshipFamily.Id}");
            message.AppendLine(CultureInfo.InvariantCulture, $"State:{relationshipFamily.State?.Name}");
            message.AppendLine(CultureInfo.InvariantCulture, $"StateId:{relationshipFamily.State?.Id}");
            message.AppendLine(CultureInfo.InvariantCulture, $"PersistentType:{relationshipFamily.PersistentType}");
            message.AppendLine(CultureInfo.InvariantCulture,
                $"QueryDefinition.ExecutionPath:{string.Join(",", relationshipFamily.QueryDefinition?.ExecutionPath ?? new List<string>())}");
            message.AppendLine(CultureInfo.InvariantCulture,
                $"QueryDefinition.Id: {relationshipFamily.QueryDefinition?.Id}");
            message.AppendLine(CultureInfo.InvariantCulture,
                $"QueryDefinition.QueryItem.ItemTypeId: {relationshipFamily.QueryDefinition?.QueryItem?.ItemTypeId}");
            message.AppendLine(CultureInfo.InvariantCulture,
                $"QueryDefinition.QueryItem.RefId: {relationshipFamily.QueryDefinition?.QueryItem?.RefId}");
            message.AppendLine(CultureInfo.InvariantCulture,
                $"QueryDefinition.QueryItem.Alias: {relationshipFamily.QueryDefinition?.QueryItem?.Alias}");
            foreach (var familyElement in relationshipFamily.FamilyElements)
            {
                message.AppendLine(CultureInfo.InvariantCulture, $"FamilyElement.Id: {familyElement?.Id}");
                message.AppendLine(CultureInfo.InvariantCulture, $"FamilyElement.SourceId: {familyElement?.SourceId}");
                message.AppendLine("-----");
            }

            foreach (var queryItem in relationshipFamily.QueryItems)
            {
                message.AppendLine(CultureInfo.InvariantCulture, $"QueryItem.RefId: {queryItem?.RefId}");
                message.AppendLine(CultureInfo.InvariantCulture, $"QueryItem.Id: {queryItem?.Id}");
                message.AppendLine(CultureInfo.InvariantCulture, $"QueryItem.SourceId: {queryItem?.SourceId}");
                message.AppendLine(CultureInfo.InvariantCulture, $"QueryItem.ItemTypeId: {queryItem?.ItemTypeId}");
                message.AppendLine("-----");
            }
        }

        /// <summary>
        /// Appends the element, its relationship and each of its query items to message for the
        /// exception text. The relationship and list entries may be null.
        /// </summary>
        private static void FetchFamilyElementDebugInfo(FamilyElement familyElement, StringBuilder message)
        {
            message.AppendLine(CultureInfo.InvariantCulture, $"FamilyElement.Id: {familyElement.Id}");
            message.AppendLine(CultureInfo.InvariantCulture, $"FamilyElement.SourceId: {familyElement.SourceId}");
            message.AppendLine(
                CultureInfo.InvariantCulture,
                $"FamilyElement.Relationship.Id: {familyElement.Relationship?.Id}");
            message.AppendLine(
                CultureInfo.InvariantCulture,
                $"FamilyElement.Relationship.DepartureItemTypeId: {familyElement.Relationship?.DepartureItemTypeId}");
            message.AppendLine(
                CultureInfo.InvariantCulture,
                $"FamilyElement.Relationship.DestinationItemTypeId: {familyElement.Relationship?.DestinationItemTypeId}");
            message.AppendLine(
                CultureInfo.InvariantCulture,
                $"FamilyElement.Relationship.Name: {familyElement.Relationship?.Name}");
            foreach (var familyElementQueryItem in familyElement.FamilyElementQueryItems)
            {
                message.AppendLine(
                    CultureInfo.InvariantCulture,
                    $"familyElementQueryItem.Id: {familyElementQueryItem?.Id}");
                message.AppendLine(
                    CultureInfo.InvariantCulture,
                    $"familyElementQueryItem.SourceId: {familyElementQueryItem?.SourceId}");
                message.AppendLine(
                    CultureInfo.InvariantCulture,
                    $"familyElementQueryItem.ParentQueryReferenceRefId: {familyElementQueryItem?.ParentQueryReferenceRefId}");
                message.AppendLine("-----");
            }
        }

        /// <summary>
        /// Depth-first search from queryItem for an outgoing reference whose RefId equals
        /// parentQueryReferenceRefId. On a match, queryItemRefId receives that reference's child
        /// item RefId, and the non-empty value, whether set here or by a deeper call, ends every
        /// enclosing loop. The visited set is keyed by query item RefId, so cyclic or shared
        /// references are walked once. With no match, queryItemRefId keeps the value passed in.
        /// </summary>
        private static void FindQueryItemRefIdRecursively(QueryItem queryItem, string parentQueryReferenceRefId,
            ref string queryItemRefId, HashSet<string> processedQueryItemsRefIds)
        {
            if (processedQueryItemsRefIds.Contains(queryItem.RefId))
            {
                return;
            }

            processedQueryItemsRefIds.Add(queryItem.RefId);

            foreach (var queryReference in queryItem.OutgoingReferences)
            {
                if (parentQueryReferenceRefId == queryReference.RefId)
                {
                    queryItemRefId = queryReference.ChildQueryItem.RefId;
                }

                if (!string.IsNullOrEmpty(queryItemRefId))
                {
                    return;
                }

                FindQueryItemRefIdRecursively(queryReference.ChildQueryItem, parentQueryReferenceRefId,
                    ref queryItemRefId, processedQueryItemsRefIds);
            }
        }

        /// <summary>
        /// Returns the derived relationship id for a query item that some family element resolved
        /// to, or null for any other item. A null argument throws ArgumentNullException.
        /// </summary>
        public string GetDerivedRelationshipId(string queryItemId)
        {
            PopulateDictionariesIfNeed();

            if (!_derivedRelationshipIdByQueryItemId.ContainsKey(queryItemId))
            {
                return null;
            }

            return _derivedRelationshipIdByQueryItemId[queryItemId]; // O(1)
        }

        /// <summary>
        /// True only for query item ids that are the root item of some family's query definition.
        /// </summary>
        public bool IsDeparture(string queryItemId)
        {
            PopulateDictionariesIfNeed();

            return _departureQueryItemIds.Contains(queryItemId); // O(1)
        }

        /// <summary>
        /// Scans families in order and returns the item type of the first query item with that id,
        /// or null when no family has it.
        /// </summary>
        public string GetItemTypeId(string queryItemId)
        {
            foreach (var relationshipFamily in _relationshipFamilies.Value)
            {
                var queryItem = relationshipFamily.QueryItems.FirstOrDefault(item => item.Id == queryItemId);
                if (queryItem != null)
                {
                    return queryItem.ItemTypeId;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the ids of query items with the given item type across all families. Distinct
        /// drops ids repeated between families and runs when the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetQueryItemIds(string itemTypeId)
        {
            var queryItemIds = new List<string>();

            foreach (var relationshipFamily in _relationshipFamilies.Value)
            {
                var queryItemIdsFound = relationshipFamily.QueryItems.Where(item => item.ItemTypeId == itemTypeId).Select(item => item.Id);
                queryItemIds.AddRange(queryItemIdsFound);
            }

            return queryItemIds.Distinct();
        }

        /// <summary>
        /// Depth-first search for the query item whose RefId is queryItemRefIdToFind, starting with
        /// currentQueryItem itself. Each direct child is compared before the search descends into
        /// it. The visited set and the early exit work as in FindQueryItemRefIdRecursively, and
        /// foundQueryItem stays null when the RefId is unreachable.
        /// </summary>
        private static void FindQueryItemByQueryItemRefIdRecursively(QueryItem currentQueryItem, string queryItemRefIdToFind,
            ref QueryItem foundQueryItem, HashSet<string> processedQueryItemsRefIds)
        {
            if (processedQueryItemsRefIds.Contains(currentQueryItem.RefId))
            {
                return;
            }

            processedQueryItemsRefIds.Add(currentQueryItem.RefId);

            if (currentQueryItem.RefId == queryItemRefIdToFind)
            {
                foundQueryItem = currentQueryItem;
                return;
            }

            foreach (var queryReference in currentQueryItem.OutgoingReferences)
            {
                if (queryItemRefIdToFind == queryReference.ChildQueryItem.RefId)
                {
                    foundQueryItem = queryReference.ChildQueryItem;
                }

                if (foundQueryItem != null)
                {
                    return;
                }

                FindQueryItemByQueryItemRefIdRecursively(queryReference.ChildQueryItem, queryItemRefIdToFind,
                    ref foundQueryItem, processedQueryItemsRefIds);
            }
        }

        /// <summary>
        /// Builds a query that returns the ids of those start items matching the departure's root
        /// item. It uses the first family containing departureQueryItemId, and that query item must
        /// be the family's root.
        /// </summary>
        public QueryDefinition GetDepartureQueryDefinition(IEnumerable<string> startItemIds, string departureQueryItemId)
        {
            foreach (var relationshipFamily in _relationshipFamilies.Value)
            {
                // !All(id differs) is true exactly when some query item has the id. A family with
                // no query items counts as not found.
                var departureFound = !relationshipFamily.QueryItems.All(item => item.Id != departureQueryItemId);
                if (!departureFound)
                {
                    continue;
                }

                var actualRefId = relationshipFamily.QueryItems.First(item => item.Id == departureQueryItemId).RefId;

                var rootQueryItem = relationshipFamily.QueryDefinition.QueryItem;
                // A non-root match throws at once instead of moving on to later families.
                if (rootQueryItem.RefId != actualRefId)
                {
                    throw new ArgumentException(string.Format(
                        CultureInfo.InvariantCulture,
                        "Existing Query Item Ref Ids do not match: '{0}' vs '{1}'.",
                        rootQueryItem.RefId,
                        actualRefId));
                }

                // The copy loses all references, so the query covers the root item alone. Its
                // selection is narrowed to "id".
                var clonedRootQueryItem = rootQueryItem.Clone();
                clonedRootQueryItem.OutgoingReferences.Clear();
                clonedRootQueryItem.IncomingReferences.Clear();
                clonedRootQueryItem.SelectProperties = new HashSet<QueryItemProperty>
                {
                    new QueryItemProperty
                    {
                        Name = "id",
                        QueryItem = clonedRootQueryItem
                    }
                };

                // Example: start ids ["a","b"] with an existing condition C give AND(id IN
                // ("a","b"), C). With no condition, the IN expression is used alone.
                // AvailableProperties must contain "id".
                var newStartFilter = new InExpression(new Property(clonedRootQueryItem.AvailableProperties["id"]), startItemIds.ToList());
                var formattedConditionalExpression = clonedRootQueryItem.Condition != null
                    ? new AndExpression { newStartFilter, clonedRootQueryItem.Condition }
                    : (Expression)newStartFilter;

                clonedRootQueryItem.Condition = formattedConditionalExpression;
                return new QueryDefinition { ExecutionPath = new List<string>(), QueryItem = clonedRootQueryItem };
            }

            // No family contains the departure query item id.
            throw new ArgumentException(string.Format(
                CultureInfo.InvariantCulture,
                "Departure Query Item Id: '{0}' is invalid.",
                departureQueryItemId));
        }

        /// <summary>
        /// Passes isSuccessors = true, so only items mapped to derived relationships pass the
        /// filter.
        /// </summary>
        public QueryDefinition GetSuccessorsQueryDefinition(IEnumerable<string> startItemIds, string queryItemId)
        {
            return GetSuccessorsOrPredecessorsQueryDefinition(startItemIds, queryItemId, true);
        }

        /// <summary>
        /// Passes isSuccessors = false, so family roots (departures) also pass the filter.
        /// </summary>
        public QueryDefinition GetPredecessorsQueryDefinition(IEnumerable<string> startItemIds, string queryItemId)
        {
            return GetSuccessorsOrPredecessorsQueryDefinition(startItemIds, queryItemId, false);
        }

        /// <summary>
        /// Finds the family and tree node for queryItemId and builds a filter from the relationship
        /// lookups. It lets QueryBuilderPath derive a new root query item, which it then limits to
        /// startItemIds.
        /// </summary>
        private QueryDefinition GetSuccessorsOrPredecessorsQueryDefinition(IEnumerable<string> startItemIds, string queryItemId, bool isSuccessors)
        {
            // SingleOrDefault throws InvalidOperationException when the id occurs in more than one
            // family.
            var relationshipFamily = _relationshipFamilies.Value
                .SingleOrDefault(rf => rf.QueryItems.Any(item => item.Id == queryItemId));

            if (relationshipFamily == null)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Query Item with id: '{0}' is not found in the Active DR Families.",
                    queryItemId));
            }

            var queryItemRefId = relationshipFamily.QueryItems.First(item => item.Id == queryItemId).RefId;
            QueryItem foundQueryItem = null;
            // The QueryItems entry supplies only the RefId. The node passed to CreateNewQueryItem
            // is the one reached from the root of the query tree.
            FindQueryItemByQueryItemRefIdRecursively(relationshipFamily.QueryDefinition.QueryItem, queryItemRefId, ref foundQueryItem, new HashSet<string>());

            if (foundQueryItem == null)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Query Item wasn't found, check if QueryDefinition with id: '{0}' is corrupted.",
                    relationshipFamily.QueryDefinition.Id));
            }

            var queryItemIdByQueryItemRefId = GetQueryItemIdByQueryItemRefId();

            // An item passes if it is mapped to a derived relationship, or, for predecessors only,
            // if it is a family root. The lookup throws KeyNotFoundException for a RefId missing
            // from all families' QueryItems. The first GetDerivedRelationshipId call fills the
            // dictionaries if they are still empty.
            Func<QueryItem, bool> queryItemsFiltrationSuccessors = qi =>
            {
                string queryItemIdToCheck = queryItemIdByQueryItemRefId[qi.RefId];

                if (GetDerivedRelationshipId(queryItemIdToCheck) != null)
                {
                    return true;
                }

                if (isSuccessors)
                {
                    return false;
                }

                return IsDeparture(queryItemIdToCheck);
            };

            var newQueryItem = QueryBuilderPath.CreateNewQueryItem(foundQueryItem, isSuccessors, queryItemsFiltrationSuccessors);
            if (newQueryItem == null)
            {
                // This DR Family is already valid.
                return null;
            }

            // Same start-id restriction as in GetDepartureQueryDefinition, applied to the item
            // returned by CreateNewQueryItem.
            var newStartFilter = new InExpression(new Property(newQueryItem.AvailableProperties["id"]), startItemIds.ToList());
            var formattedConditionalExpression = newQueryItem.Condition != null
                ? new AndExpression { newStartFilter, newQueryItem.Condition }
                : (Expression)newStartFilter;

            newQueryItem.Condition = formattedConditionalExpression;
            return new QueryDefinition { ExecutionPath = new List<string>(), QueryItem = newQueryItem };
        }
        #endregion
    }
}
