/*
 * Holds the relationship family ids, kept exactly as given, for the universal-relationship drop
 * command to hand to its saver.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
  internal sealed class DropUniversalRelationshipsByDerivedRelationshipContext
  {
    public IEnumerable<string> RelationshipFamilyIds { get; }

    public DropUniversalRelationshipsByDerivedRelationshipContext(IEnumerable<string> relationshipFamilyIds)
    {
      RelationshipFamilyIds = relationshipFamilyIds;
    }
  }
}
