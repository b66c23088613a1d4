namespace Aras.Server.Core
{
	/// <summary>The server's Variable items, through the server cache.</summary>
	public interface ICacheInnovatorVariables
	{
		/// <summary>Null when the variable is not set; a null databaseId means the current database.</summary>
		VarInfo GetVarInfo(string name, string databaseId);
	}

	/// <summary>One Variable item as cached.</summary>
	public class VarInfo
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}
}
