using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Domain;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships
{
	/// <summary>
	/// Only the constructor is present. It builds the lookup query and a validator that share the
	/// injected caches and database.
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
	}
}
