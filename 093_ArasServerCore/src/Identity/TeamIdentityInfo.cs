using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>
	/// One member of a team: the member identity and the role identity it holds in the team (empty
	/// when it has none).
	/// </summary>
	[Serializable]
	public class TeamIdentityInfo
	{
		public TeamIdentityInfo(string relatedId, string teamRole)
		{
			RelatedId = relatedId;
			TeamRole = teamRole;
		}

		public string RelatedId { get; }

		public string TeamRole { get; }
	}

	/// <summary>The members of one team.</summary>
	[Serializable]
	public class TeamIdentitiesList : List<TeamIdentityInfo>
	{
	}
}
