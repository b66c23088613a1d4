using System;

namespace Aras.Server.Core
{
	/// <summary>The cached definition of one xClass: a class of an xClassificationTree (its source).</summary>
	[Serializable]
	public class XClassInfo
	{
		public string Id { get; set; }
		public string Name { get; set; }
		/// <summary>The id of the xClassificationTree the class belongs to.</summary>
		public string SourceId { get; set; }
	}

	/// <summary>The cached definition of one xClassificationTree.</summary>
	[Serializable]
	public class XClassificationTreeInfo
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}
}
