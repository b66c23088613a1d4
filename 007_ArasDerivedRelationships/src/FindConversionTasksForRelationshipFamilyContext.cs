/*
 * Carries the relationship family id that the conversion-task query searches for inside task user
 * data.
 */
namespace Aras.DerivedRelationships
{
  internal sealed class FindConversionTasksForRelationshipFamilyContext
  {
    public string RelationshipFamilyId { get; }

    public FindConversionTasksForRelationshipFamilyContext(string relationshipFamilyId)
    {
      RelationshipFamilyId = relationshipFamilyId;
    }
  }
}
