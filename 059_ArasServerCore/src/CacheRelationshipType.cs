/*
 * Answers relationship-type lookups from one RelationshipTypesInfo snapshot. Every public method
 * gets that snapshot from the base cache under RelationshipTypesInfo.GetKey(), passing a factory
 * that builds it from the database connection and the session's i18n context. Lookups then go
 * through the snapshot's dictionaries, keyed by source id, related id, id, relationship id or
 * name. GetRelTypeInfo wraps TryGetRelTypeInfo and turns a miss into a
 * RelationshipTypeNotFoundException, labelled through ConvertCriteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.IOME;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    /// <summary>
    /// Ties RelationshipTypesInfo and RelationshipTypeInfo to the Generic cache segment through the
    /// "GetItemTypeDependencies" member; MetadataCacheModule passes this assembly to
    /// RegisterCacheDependencies.
    /// </summary>
    [CacheDependency(CacheSegmentType.Generic, typeof(RelationshipTypesInfo), "GetItemTypeDependencies")]
    [CacheDependency(CacheSegmentType.Generic, typeof(RelationshipTypeInfo), "GetItemTypeDependencies")]
    internal class CacheRelationshipType : ICacheRelationshipType
    {
        public CacheRelationshipType(
            IBaseCache baseCache,
            IDatabase database,
            IErrorLookup errorLookup,
            ISessionI18nProvider sessionI18NProvider
        )
        {
            _baseCache = baseCache;
            _database = database;
            _errorLookup = errorLookup;
            _sessionI18NProvider = sessionI18NProvider;
        }

        // Need to get all the relationships that are sourceId type or are for all types, or return null
        public List<RelationshipTypeInfo> GetRelTypesList(string sourceId, bool includeForAlls)
        {
            // A null or empty sourceId returns null rather than an empty list, so callers must
            // check for null.
            if (string.IsNullOrEmpty(sourceId))
                return null;
            var relTypesInfo = _baseCache.CacheDriverNotNull(
                RelationshipTypesInfo.GetKey(),
                list => RelationshipTypesInfoCreator.GetInstance(
                    _database.InnDatabase, _sessionI18NProvider.GetSessionI18nContext()));
            // A source id missing from the index gives a new empty list. A known one is turned
            // into a new list with ToList, so adding to the result does not change the snapshot's
            // index.
            var list = relTypesInfo.BySourceId.ContainsKey(sourceId)
                ? relTypesInfo.BySourceId[sourceId]?.ToList()
                : new List<RelationshipTypeInfo>();
            // With includeForAlls, the types whose source id is null are appended after the
            // source-specific ones. For example, two matches plus one for-all type give a
            // three-item list with the for-all type last.
            return !includeForAlls ? list
                : list.Concat(relTypesInfo.ByNullValuedSourceId)?.ToList();
        }

        public RelationshipTypeInfo GetRelTypeInfo(CriteriaForRelationshipType criteriaType, string criteriaValue)
        {
            var relTypeInfo = TryGetRelTypeInfo(criteriaType, criteriaValue);
            if (relTypeInfo == null)
            {
                // If the criterion is not one of the three known values, ConvertCriteria throws
                // ArgumentOutOfRangeException here. The caller then sees that exception instead of
                // the not-found one.
                var stringCriteria = ConvertCriteria(criteriaType);
                throw RelationshipTypeNotFoundException.Create(_errorLookup, stringCriteria, criteriaValue);
            }
            return relTypeInfo;
        }

        public RelationshipTypeInfo TryGetRelTypeInfo(CriteriaForRelationshipType criteriaType, string criteriaValue)
        {
            var relTypeInfo = _baseCache.CacheDriverNotNull(
                RelationshipTypesInfo.GetKey(),
                list => RelationshipTypesInfoCreator.GetInstance(_database.InnDatabase, _sessionI18NProvider.GetSessionI18nContext()));
            // Each criterion reads its own index. A missing key and an unknown criterion both
            // return null rather than throwing.
            switch (criteriaType)
            {
                case CriteriaForRelationshipType.Id:
                    return relTypeInfo.ById.ContainsKey(criteriaValue)
                        ? relTypeInfo.ById[criteriaValue]
                        : null;
                case CriteriaForRelationshipType.RelationshipId:
                    return relTypeInfo.ByRelationshipId.ContainsKey(criteriaValue)
                        ? relTypeInfo.ByRelationshipId[criteriaValue]
                        : null;
                case CriteriaForRelationshipType.Name:
                    return relTypeInfo.ByName.ContainsKey(criteriaValue)
                        ? relTypeInfo.ByName[criteriaValue]
                        : null;
                default:
                    return null;
            }
        }

        public List<RelationshipTypeInfo> GetUsedasRelTypesList(string relatedId)
        {
            // As in GetRelTypesList, a null or empty relatedId returns null, and an id missing
            // from ByRelatedId gives a new empty list.
            if (string.IsNullOrEmpty(relatedId))
                return null;
            var relTypesInfo = _baseCache.CacheDriverNotNull(
                RelationshipTypesInfo.GetKey(),
                list => RelationshipTypesInfoCreator.GetInstance(
                    _database.InnDatabase, _sessionI18NProvider.GetSessionI18nContext()));
            return relTypesInfo.ByRelatedId.ContainsKey(relatedId)
                ? relTypesInfo.ByRelatedId[relatedId]?.ToList()
                : new List<RelationshipTypeInfo>();
        }

        private static string ConvertCriteria(CriteriaForRelationshipType criteriaType)
        {
            // Maps the criterion to the field label put into the not-found error; for example,
            // RelationshipId becomes "relationship_id".
            return criteriaType switch
            {
                CriteriaForRelationshipType.Id => "id",
                CriteriaForRelationshipType.RelationshipId => "relationship_id",
                CriteriaForRelationshipType.Name => "name",
                _ => throw new ArgumentOutOfRangeException(nameof(criteriaType))
            };
        }

        private readonly IBaseCache _baseCache;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly ISessionI18nProvider _sessionI18NProvider;
    }
}
