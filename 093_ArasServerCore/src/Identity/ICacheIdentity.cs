namespace Aras.Server.Core
{
	/// <summary>
	/// Identity definitions through the server cache.
	/// </summary>
	public interface ICacheIdentity
	{
		/// <summary>With safeCheck a missing identity gives null instead of an exception.</summary>
		IdentityInfo GetIdentityInfo(CriteriaType criteriaType, string criteria, bool safeCheck = false);

		/// <summary>Every Alias relationship, by identity.</summary>
		AliasesInfo GetAliases();

		/// <summary>Every Member relationship between identities.</summary>
		MembersInfo GetMembers();
	}
}
