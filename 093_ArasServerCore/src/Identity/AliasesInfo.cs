using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>The Alias relationships of the users, by the identity they link to.</summary>
	[Serializable]
	public class AliasesInfo
	{
		public AliasesInfo(IReadOnlyDictionary<string, IReadOnlyCollection<AliasInfo>> byRelatedId)
		{
			ByRelatedId = byRelatedId;
		}

		/// <summary>The aliases of each identity id.</summary>
		public IReadOnlyDictionary<string, IReadOnlyCollection<AliasInfo>> ByRelatedId { get; }
	}

	/// <summary>One Alias relationship: a user (source) and its alias identity (related).</summary>
	[Serializable]
	public class AliasInfo
	{
		public string Id { get; set; }
		public string SourceId { get; set; }
		public string RelatedId { get; set; }
		/// <summary>Whether the alias counts: its user exists and is not disabled.</summary>
		public bool IsActive { get; set; }
	}
}
