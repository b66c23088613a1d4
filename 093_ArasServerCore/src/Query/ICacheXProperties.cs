using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>The cached definitions of the extended properties (xPropertyDefinition items).</summary>
	public interface ICacheXProperties
	{
		/// <summary>The definitions with these ids, by id; an unknown id has no entry.</summary>
		IDictionary<string, PropertyInfo> GetXProperties(IEnumerable<string> ids);

		ICollection<XClassificationTreeInfo> GetXClassificationTrees();
		/// <summary>The xClass with that id.</summary>
		XClassInfo GetXClassInfo(string xClassId);

		/// <summary>The xClassificationTree with that id.</summary>
		XClassificationTreeInfo GetXClassificationTreeInfo(string xClassificationTreeId);
	}
}
