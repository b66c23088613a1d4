/*
 * Blocks promotions of relationship families from Preliminary to Persisting while any
 * unidr_Relationship item points, through dr_relationship_id, at a dr_Relationship that no Active
 * dr_RelationshipFamily reaches via dr_FamilyElement. Main returns early when no transition
 * matches; otherwise it runs one get on unidr_Relationship with a raw where clause and throws an
 * error listing the ids it finds.
 */
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Aras.DerivedRelationships
{
	internal sealed class IsUnidrRelationshipsExistsForUnactiveRelationshipFamily
		: IInternalMethod
	{
		private readonly Innovator _innovator;
		private const string errorMessage =
			"Some unidr_Relationship items belong to inactive dr_RelationshipFamily items.\r\n" +
			"You should manually remove them by dr_relationship_id in ({0}) criteria";

		/// <summary>
		/// SQL condition on unidr_Relationship that keeps rows whose dr_relationship_id is outside
		/// the set of relationships reachable from Active families; those rows are the ones
		/// reported.
		/// </summary>
		private const string whereClause =
			"NOT(unidr_Relationship.dr_relationship_id IN " +
			"(SELECT id FROM dr_Relationship WHERE id IN " +
			"(SELECT dr_relationship_id FROM dr_FamilyElement WHERE " +
			"source_id IN (SELECT id FROM dr_RelationshipFamily WHERE " +
			"state = 'Active'))))";

		public IsUnidrRelationshipsExistsForUnactiveRelationshipFamily(
			IServerConnection iomConnection)
			: this(IomFactory.CreateInnovator(iomConnection))
		{
		}

		public IsUnidrRelationshipsExistsForUnactiveRelationshipFamily(
			Innovator innovator)
		{
			_innovator = innovator;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			// One matching transition is enough to run the check, and the check covers all
			// unidr_Relationship items, not only those of the promoted families.
			if (!((OnBeforePromoteEventArgs)eventData).ItemTransitions
				.Select(x => new
				{
					Id = x.Key,
					Transition = x.Value
				})
				.Where(x => IsPromotedFromPreliminaryToPersisting(x.Transition))
				.Select(x => x.Id)
				.Any())
			{
				return;
			}

			Item relationships = _innovator.newItem("unidr_Relationship");
			relationships.setAttribute("select", "id");
			relationships.setAttribute("where", whereClause);
			relationships = relationships.apply("get");
			// An error result that is empty, as with no items found, falls through as no
			// offenders; other errors are rethrown with the server's response.
			if (relationships.isError() && !relationships.isEmpty())
			{
				throw new InnovatorServerException(relationships.dom);
			}

			List<Item> unaccessibleUniversalRelationships = relationships.Enumerate().ToList();
			if (unaccessibleUniversalRelationships.Any())
			{
				List<string> ids = unaccessibleUniversalRelationships.Select(u => u.getID()).ToList();
				// Example: offending ids A and B give a message ending in "in (A, B) criteria".
				throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, errorMessage, string.Join(", ", ids)));
			}
		}

		private static bool IsPromotedFromPreliminaryToPersisting(
			LifeCycleTransitionInfo transition)
		{
			return transition.FromState.Name == RelationshipFamilyLifeCycleState.Preliminary &&
				transition.ToState.Name == RelationshipFamilyLifeCycleState.Persisting;
		}
	}
}
