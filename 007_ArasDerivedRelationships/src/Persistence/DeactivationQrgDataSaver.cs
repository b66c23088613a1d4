/*
 * Deletes every stored derived-relationship row that belongs to a given list of relationship
 * families, ignoring the add and delete sets the base class computes. Handlers of those families
 * still run before and after the delete, but with null new and obsolete relationship lists and
 * null system temporary information, because PrepareEventArguments and
 * GetSystemTemporaryRelationshipsInfo both return null.
 */
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using IMethodEvaluator = Aras.Server.Core.Abstractions.Internal.IMethodEvaluator;

#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable SA1300 // Element should begin with upper-case letter
namespace Aras.DerivedRelationships.Persistence
{
    internal class DeactivationQrgDataSaver : BaseQrgDataSaver
    {
        private readonly IDatabase _database;
        private readonly IEnumerable<string> _relationshipFamilyIds;

        /// <summary>
        /// CHARINDEX looks for each row's relationship id as a substring of the comma-joined id
        /// list, and the binary collation makes the comparison case- and accent-sensitive. Example:
        /// ids A1 and B2 give "A1,B2", so a row holding B2 is deleted.
        /// </summary>
        private const string DeleteCommandTemplate = "DELETE FROM innovator.unidr_Relationship\r\nWHERE CHARINDEX(DR_RELATIONSHIP_ID COLLATE Latin1_General_BIN2, @relationshipIds) > 0";

        public DeactivationQrgDataSaver(
            UnidrRecordProvider unidrRecordProvider,
            IQueryBuilderQualifier qualifier,
            IMethodEvaluator methodEvaluator,
            IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            IDatabase database,
            IEnumerable<string> relationshipFamilyIds,
            ICacheItemType cacheItemType)
            : base(unidrRecordProvider, qualifier, methodEvaluator, relationshipFamilyInfoAggregator, cacheItemType)
        {
            _database = database;
            _relationshipFamilyIds = relationshipFamilyIds;
        }

        protected override PersistenceKind PersistenceKind => PersistenceKind.Deactivate;

        protected override Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>> PrepareEventArguments(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete)
        {
            return null;
        }

        protected override void PersistImplementation(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete)
        {
            // Relationship ids from every requested family; an unknown family id contributes none,
            // and with no ids at all no command is sent.
            var ids = _relationshipFamilyIds.SelectMany(GetDerivedRelationshipByRelationshipFamily).Select(relationship => relationship.Id).ToList();

            if (ids.Any())
            {
                var idsString = string.Join(",", ids);

                var param = new InnovatorDBCommandParameterCollection();
                // The ids travel as a single string parameter rather than being spliced into the
                // SQL text.
                param.Add("@relationshipIds", InnovatorDataType.String, idsString);
                var sql = DeleteCommandTemplate;
                _database.InnDatabase.ExecuteSQL(sql, param);
            }
        }

        protected override IEnumerable<RelationshipFamily> GetRelationshipFamilies()
        {
            // Only persistent families whose id is in the requested list receive before and after
            // events.
            return _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent).Where(drf => _relationshipFamilyIds.Contains(drf.Id));
        }

        protected override SystemTemporaryRelationshipsInfo GetSystemTemporaryRelationshipsInfo()
        {
            return null;
        }

        private IList<Relationship> GetDerivedRelationshipByRelationshipFamily(string relationshipFamilyId)
        {
            var relationshipFamily = _relationshipFamilyInfoAggregator
                                                        .GetRelationshipFamilies(PersistentType.Persistent)
                                                        .FirstOrDefault(f => f.Id == relationshipFamilyId);
            return relationshipFamily == null ?
                        System.Array.Empty<Relationship>() :
                        relationshipFamily.FamilyElements.Select(x => x.Relationship).ToList();
        }
    }
}
