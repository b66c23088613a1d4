using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// How an item type versions its items; the promotion asks it for the version columns to set.
	/// Kept beside SetItemStateInstructions, which its promote SQL takes.
	/// </summary>
	public abstract class VersioningDiscipline
	{
		/// <summary>
		/// SET fragments (without leading comma) for the version columns when items reach the
		/// state, their parameters added to the collection; empty when nothing changes.
		/// </summary>
		public abstract string GetSqlToSetVersionPropertiesOnPromote(LifeCycleStateInfo newLifeCycleState, SetItemStateInstructions instructions, InnovatorDatabase database, InnovatorDBCommandParameterCollection parameters);

		/// <summary>The new_version flag (1 or 0) of an item added with the values it carries.</summary>
		public abstract int GetNewVersionValueForNewItem(System.Xml.XmlElement item, IGetItem getItem);
	}

	/// <summary>Picks the versioning discipline of an item type.</summary>
	public interface IVersioningDisciplineFactory
	{
		VersioningDiscipline Create(bool isVersionable, string versioningDisciplineType);
	}
}
