/*
 * Persists derived-relationship records through a bulk data access object, issuing deletes before
 * adds, and adapts the shared saving flow of BaseQrgDataSaver to two persistence kinds, Regular
 * and Remediate. The kind fixed at construction is what these overrides branch on. It decides
 * which relationship families are returned, whether event handlers are called and whether
 * remediation counts are logged. Any other kind value makes the two switch-based methods throw
 * InvalidOperationException. Event arguments are passed through as the same two sets, and no
 * temporary-relationships info is supplied.
 */
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Loggers;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.ChangeTracker;
using ItemChange = Aras.Server.Core.ChangeTracker.ItemChange;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Persistence
{
    internal class PersistingQrgDataSaver : BaseQrgDataSaver
    {
        /// <summary>
        /// Read only in Remediate mode, where it selects a single family by an ordinal,
        /// case-sensitive id match.
        /// </summary>
        private readonly string _relationshipFamilyId;
        private readonly IUnidrRecordBulkDataAccess _unidrRecordBulkDataAccess;
        private readonly RemediationProcessLogger _remediationProcessLogger;
        /// <summary>
        /// Passed to the remediation log calls only; it does not change what is deleted or added.
        /// </summary>
        private readonly bool _isAutoRemediation;

        public PersistingQrgDataSaver(UnidrRecordProvider unidrRecordProvider,
            IQueryBuilderQualifier qualifier,
            IUnidrRecordBulkDataAccess unidrRecordBulkDataAccess,
            IMethodEvaluator methodEvaluator,
            IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            ICacheItemType cacheItemType,
            ILoggerFactory loggerFactory,
            IInnovatorVariables variables,
            Api.PersistenceKind persistenceKind,
            string relationshipFamilyId,
            bool isAutoRemediation)
            : base(unidrRecordProvider, qualifier, methodEvaluator, relationshipFamilyInfoAggregator, cacheItemType)
        {
            _unidrRecordBulkDataAccess = unidrRecordBulkDataAccess;
            PersistenceKind = persistenceKind;
            _relationshipFamilyId = relationshipFamilyId;

            _remediationProcessLogger = new RemediationProcessLogger(loggerFactory, variables);
            _isAutoRemediation = isAutoRemediation;
        }

        /// <summary>
        /// Set once in the constructor, so every override below sees the same kind for the life of
        /// the saver.
        /// </summary>
        protected override Api.PersistenceKind PersistenceKind { get; }

        protected override Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>> PrepareEventArguments(
            HashSet<UnidrRecord> unidrInfosToAdd,
            HashSet<UnidrRecord> unidrInfosToDelete)
        {
            // The tuple holds the same set instances, not copies, so later changes to either set
            // are visible through it.
            return new Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>>(unidrInfosToAdd, unidrInfosToDelete);
        }

        protected override void PersistImplementation(HashSet<UnidrRecord> unidrRecordsToAdd, HashSet<UnidrRecord> unidrRecordsToDelete)
        {
            // Deletes are issued before adds, and each bulk call is skipped for an empty set, so
            // the bulk layer never receives an empty collection.
            if (unidrRecordsToDelete.Any())
            {
                _unidrRecordBulkDataAccess.Delete(unidrRecordsToDelete);
            }

            if (unidrRecordsToAdd.Any())
            {
                _unidrRecordBulkDataAccess.Add(unidrRecordsToAdd);
            }

            // Only a remediation run logs counts; zero counts are still logged when a set is empty.
            var isAdditionalLoggingRequired = PersistenceKind == Api.PersistenceKind.Remediate;
            if (isAdditionalLoggingRequired)
            {
                _remediationProcessLogger.LogRemovedUnidrRecordsByRemediation(unidrRecordsToDelete.Count, _isAutoRemediation);
                _remediationProcessLogger.LogAddedUnidrRecordsByRemediation(unidrRecordsToAdd.Count, _isAutoRemediation);
            }
        }

        protected override IEnumerable<RelationshipFamily> GetRelationshipFamilies()
        {
            // Regular covers every persistent family that is Active or Persisting. Remediation
            // narrows this to the one family whose id matches exactly, so an
            // unknown id yields an empty sequence.
            switch (PersistenceKind)
            {
                case Api.PersistenceKind.Regular:
                    return _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent).Where(
                        drf => drf.State.Name == RelationshipFamilyLifeCycleState.Active
                            || drf.State.Name == RelationshipFamilyLifeCycleState.Persisting);
                case Api.PersistenceKind.Remediate:
                    return _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent).Where(
                        drf => string.Equals(drf.Id, _relationshipFamilyId, StringComparison.Ordinal));
            }

            // Reached for any PersistenceKind value that neither case handles.
            throw new InvalidOperationException();
        }

        protected override SystemTemporaryRelationshipsInfo GetSystemTemporaryRelationshipsInfo()
        {
            // Returning null means this saver supplies no temporary-relationships info.
            return null;
        }

        protected override bool IsCallEventHandlers(
            List<UnidrRelationship> newRelationships,
            List<UnidrRelationship> obsoleteRelationships,
            ItemChange[] drfItemChanges)
        {
            // Remediation always raises event handlers. Regular raises them only when the family
            // items themselves changed.
            switch (PersistenceKind)
            {
                case Api.PersistenceKind.Remediate:
                    return true;
                case Api.PersistenceKind.Regular:
                    // With no family item changes, the lists must both be empty: one new
                    // relationship throws, while two empty lists give false. Any item change gives
                    // true whatever the lists hold.
                    if (!drfItemChanges.Any())
                    {
                        if (newRelationships.Any() || obsoleteRelationships.Any())
                        {
                            throw new InvalidOperationException("Inconsistent state. We don't have DRF Item Changes, but have Universal Derived Relationships to change");
                        }
                    }

                    return drfItemChanges.Any();
            }

            // Any other kind throws, matching GetRelationshipFamilies.
            throw new InvalidOperationException();
        }
    }
}
