/*
 * Immutable pair of a relationship family id and a target state name, used as the input of
 * PromoteDerivedRelationshipsFamilyCommand.
 */
namespace Aras.DerivedRelationships
{
  internal sealed class PromoteDerivedRelationshipsFamilyContext
  {
    public string RelationshipFamilyId { get; }

    public string State { get; }

    public PromoteDerivedRelationshipsFamilyContext(string relationshipFamilyId, string state)
    {
      RelationshipFamilyId = relationshipFamilyId;
      State = state;
    }
  }
}
