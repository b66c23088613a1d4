using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Domain;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships
{
	/// <summary>
	/// Runs after a derived relationship is added or updated: the change is refused while an
	/// active access policy uses its item attribute. The constructor builds the lookup query and a
	/// validator that share the injected caches and database.
	/// </summary>
	internal class OnAfterChangeDerivedRelationshipValidation : IInternalMethod
	{
		private const string AttributeDefinitionItemType = "ac_PolicyAccessAttrDefinition";

		private readonly IQuery<DerivedRelationshipContext, DerivedRelationshipInfo> _findDerivedRelationshipQuery;
		private readonly DerivedRelationshipValidator _derivedRelationshipValidator;
		private readonly ICacheItemType _cacheItemType;

		public OnAfterChangeDerivedRelationshipValidation(
			ICacheItemType cacheItemType,
			ICacheIdentity cacheIdentity,
			ICacheProperties cacheProperties,
			ICachePermissions cachePermissions,
			IXProperties xProperties,
			IServerConnection serverConnection,
			IDatabase database,
			IErrorLookup errorLookup)
		{
			_cacheItemType = cacheItemType;
			_findDerivedRelationshipQuery = new DerivedRelationshipInfoQuery(database);

			// The validator gets its own Innovator built over the same server connection.
			_derivedRelationshipValidator = new DerivedRelationshipValidator(
					cacheItemType,
					cacheIdentity,
					cacheProperties,
					cachePermissions,
					xProperties,
					new Innovator(serverConnection),
					database,
					errorLookup);
		}

		/// <summary>
		/// Without the access policies' attribute definitions in the database no policy can use the
		/// relationship, so nothing is checked.
		/// </summary>
		public void Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData)
		{
			if (_cacheItemType.TryGetItemType(CriteriaType.Name, AttributeDefinitionItemType) == null)
			{
				return;
			}

			var id = (eventData as OnAfterAddEventArgs)?.Id ?? (eventData as OnAfterUpdateEventArgs)?.Id;
			var derivedRelationship = _findDerivedRelationshipQuery.Ask(new DerivedRelationshipContext(id));
			if (derivedRelationship == null)
			{
				return;
			}

			var errors = _derivedRelationshipValidator.Validate(derivedRelationship);
			if (errors.Count > 0)
			{
				throw new InnovatorServerException(string.Join("\r\n", errors));
			}
		}
	}
}
