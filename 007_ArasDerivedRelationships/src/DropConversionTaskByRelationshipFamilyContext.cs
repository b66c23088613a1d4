/*
 * Carries the relationship family id that the conversion-task delete command matches against task
 * user data.
 */
namespace Aras.DerivedRelationships
{
  internal sealed class DropConversionTaskByRelationshipFamilyContext
  {
    public string RelationshipFamilyId { get; }

    public DropConversionTaskByRelationshipFamilyContext(string relationshipFamilyId)
    {
      RelationshipFamilyId = relationshipFamilyId;
    }
  }
}
