using Aras.Server.Security;

namespace Aras.Server.Core
{
	/// <summary>
	/// The system identities that server code grants to the current user for a while.
	/// </summary>
	public static class SysIdentities
	{
		/// <summary>The Administrators identity, found by its name when it is granted.</summary>
		public static Identity Administrators => Identity.GetByName("Administrators");

		/// <summary>The Conversion Manager identity, found by its name when it is granted.</summary>
		public static Identity ConversionManager => Identity.GetByName("Conversion Manager");

		/// <summary>The ES Administrator identity, found by its name when it is granted.</summary>
		public static Identity EsAdministrator => Identity.GetByName("ES Administrator");

		/// <summary>The Super User identity, found by its name when it is granted.</summary>
		public static Identity SuperUser => Identity.GetByName("Super User");

		/// <summary>The File Administrators identity, found by its name when it is granted.</summary>
		public static Identity FileAdministrators => Identity.GetByName("File Administrators");

		// The ids of the identities that stand for an item's creator, manager and owner, as the
		// permission SQL of the access control names them.
		public const string Creator = "8FE5430B42014D94AE83246F299D9CC4";

		public const string Manager = "9200A800443E4A5AAA80D0BCE5760307";

		public const string Owner = "538B300BB2A347F396C436E9EEE1976C";

		/// <summary>The id of the World identity, which every user is a member of.</summary>
		public const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
	}
}
