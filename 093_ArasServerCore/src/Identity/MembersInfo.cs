using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>The Member relationships between identities: a group (source) holds a member (related).</summary>
	[Serializable]
	public class MembersInfo
	{
		public MembersInfo(IReadOnlyDictionary<string, IReadOnlyCollection<string>> memberIdsBySourceId,
			IReadOnlyDictionary<string, IReadOnlyCollection<string>> groupIdsByRelatedId)
		{
			MemberIdsBySourceId = memberIdsBySourceId;
			GroupIdsByRelatedId = groupIdsByRelatedId;
		}

		/// <summary>The direct members of each group identity.</summary>
		public IReadOnlyDictionary<string, IReadOnlyCollection<string>> MemberIdsBySourceId { get; }

		/// <summary>The groups each identity is a direct member of.</summary>
		public IReadOnlyDictionary<string, IReadOnlyCollection<string>> GroupIdsByRelatedId { get; }
	}
}
