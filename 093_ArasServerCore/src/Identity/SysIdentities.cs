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

		// The ids of the system identities that the access control names in its SQL and checks in
		// identity lists. Super User's is the id the analyzer (001) knows it by, Team's and File
		// Administrators' the ids the access control's SQL names; the others are chosen here, and the
		// shipped identities carry them.

		/// <summary>The id of the Super User identity.</summary>
		public const string SuperUser = "6B14D33C4A7D41C188CCF2BC15BD01A3";

		/// <summary>The id of the File Administrators identity.</summary>
		public const string FileAdministrators = "4ACA79F318F7448A955AE595511AC789";

		/// <summary>The id of the identity that administers file representations.</summary>
		public const string FileRepresentationAdmin = "27D4052C789843B697F458192098691F";

		/// <summary>The id of the identity that manages file representations.</summary>
		public const string FileRepresentationManager = "C331D6F77A6749AFA9FFFA9D72AEB454";

		/// <summary>The id of the Team identity, which stands for the members of an item's team.</summary>
		public const string Team = "275764859FDE49AF817571E8BFD8CBB5";

		// The ids of the identities that stand for an item's creator, manager and owner, as the
		// permission SQL of the access control names them.
		public const string Creator = "8FE5430B42014D94AE83246F299D9CC4";

		public const string Manager = "9200A800443E4A5AAA80D0BCE5760307";

		public const string Owner = "538B300BB2A347F396C436E9EEE1976C";

		/// <summary>The id of the World identity, which every user is a member of.</summary>
		public const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
	}
}
