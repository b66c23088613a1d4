/*
 * Reuses the activation saver for one relationship family and passes every constructor argument
 * straight to the base class. Its only difference is reporting PersistenceKind.Remediate, so the
 * base class sees Remediate as the persistence kind of this save.
 */
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships.Persistence
{
    internal class RemediationQrgDataSaver: ActivationQrgDataSaver
    {
        public RemediationQrgDataSaver(
            UnidrRecordProvider unidrRecordProvider, 
            IQueryBuilderQualifier qualifier, 
            IMethodEvaluator methodEvaluator,
            IRelationshipFamilyInfoAggregator relationshipFamilyCache, 
            ICacheItemType cacheItemType, 
            string relationshipFamilyId) : base(
                unidrRecordProvider,
                qualifier,
                methodEvaluator,
                relationshipFamilyCache,
                cacheItemType,
                relationshipFamilyId)
        {
        }

        protected override PersistenceKind PersistenceKind => PersistenceKind.Remediate;
    }
}
