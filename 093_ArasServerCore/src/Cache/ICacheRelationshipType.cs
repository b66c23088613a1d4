using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Relationship type definitions, through the server cache.</summary>
    public interface ICacheRelationshipType
    {
        /// <summary>The types of the source item type, with includeForAlls also those of every source; null for no id.</summary>
        List<RelationshipTypeInfo> GetRelTypesList(string sourceId, bool includeForAlls);

        /// <summary>Throws when no relationship type matches.</summary>
        RelationshipTypeInfo GetRelTypeInfo(CriteriaForRelationshipType criteriaType, string criteriaValue);

        /// <summary>Null when no relationship type matches.</summary>
        RelationshipTypeInfo TryGetRelTypeInfo(CriteriaForRelationshipType criteriaType, string criteriaValue);

        /// <summary>The types whose related item type is relatedId; null for no id.</summary>
        List<RelationshipTypeInfo> GetUsedasRelTypesList(string relatedId);
    }
}
