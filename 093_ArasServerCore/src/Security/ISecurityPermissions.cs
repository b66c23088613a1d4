using System;
using System.Collections.Generic;
using Aras.Server.Security;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The identities of the current user for the request, with the grants that widen them for a while.
	/// </summary>
	public interface ISecurityPermissions
	{
		/// <summary>Whether the user's identities are known for this request.</summary>
		bool IsDefined { get; }

		IReadOnlyCollection<string> CurrentUserIdentitiesList { get; }

		/// <summary>The id under which the current identity list is stored in the database.</summary>
		string IdentityListId { get; }

		/// <summary>Adds the identity to the current user until the returned object is disposed.</summary>
		IDisposable GrantIdentity(string identityId);

		/// <summary>Adds the named identity to the current user until the returned object is disposed.</summary>
		IDisposable GrantIdentity(Identity identity);

		/// <summary>Puts back an identity list taken before.</summary>
		void SetIdentitiesList(IList<string> identitiesList);

		/// <summary>Whether the current identities hold any of the ids.</summary>
		bool IdentityListHasId(IEnumerable<string> ids);

		/// <summary>Whether the given identity list holds any of the ids.</summary>
		bool IdentityListHasId(IReadOnlyCollection<string> identityList, IEnumerable<string> ids);

		/// <summary>The ids of the alias identities among the current ones.</summary>
		IEnumerable<string> GetIsAliasIdentitiesList();

		bool UserHasRootIdentity();

		bool UserHasAdminIdentity();

		bool UserHasRootOrAdminIdentity();

		/// <summary>The user's initial identity ids and the identities granted or revoked since.</summary>
		(IReadOnlyCollection<string> idsInitial, IReadOnlyDictionary<string, IdentityGrant> identityGrantById) GetState();
	}
}
