/*
 * Runs before a promote and refuses any item transition from Active to Persisting unless the
 * request state holds the dr_isPromotionAllowed entry, so the move succeeds only for requests
 * where that entry has been set.
 */
using System.Linq;
using System.Xml;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Globalization;

namespace Aras.DerivedRelationships
{
	internal sealed class PreventDefaultPromoteFromActiveToPersistingState : IInternalMethod
	{
		private readonly IContextState _requestState;
		private readonly IErrorLookup _errorLookup;

		public PreventDefaultPromoteFromActiveToPersistingState(
			IContextState requstState,
			IErrorLookup errorLookup)
		{
			_requestState = requstState;
			_errorLookup = errorLookup;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			// When eventData is not before-promote arguments, the null-conditional chain yields
			// false and nothing is refused.
			bool isAnyPromotionFromActiveToPersisting =
				(eventData as OnBeforePromoteEventArgs)?.ItemTransitions
					.Any(i => IsPromotedFromActiveToPersisting(i.Value))
				?? false;
			bool isPromotionFromInternalMethodAllowed = _requestState.Contains("dr_isPromotionAllowed");

			if (isAnyPromotionFromActiveToPersisting && !isPromotionFromInternalMethodAllowed)
			{
				// The looked-up message is formatted with the Active and Persisting state names as
				// its arguments.
				throw new InnovatorServerException(
					string.Format(
						CultureInfo.InvariantCulture,
						_errorLookup.Lookup("dr_PromoteIsNotAllowed"),
						RelationshipFamilyLifeCycleState.Active,
						RelationshipFamilyLifeCycleState.Persisting));
			}
		}

		private static bool IsPromotedFromActiveToPersisting(
			LifeCycleTransitionInfo transition)
		{
			return transition.FromState.Name == RelationshipFamilyLifeCycleState.Active &&
				transition.ToState.Name == RelationshipFamilyLifeCycleState.Persisting;
		}
	}
}
