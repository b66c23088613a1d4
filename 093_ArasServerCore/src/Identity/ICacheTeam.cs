namespace Aras.Server.Core
{
	/// <summary>
	/// Team members through the server cache.
	/// </summary>
	public interface ICacheTeam
	{
		/// <summary>The Team Identity rows of the team: each member identity with its team role, if any.</summary>
		TeamIdentitiesList GetTeamIdentities(string teamId);
	}
}
