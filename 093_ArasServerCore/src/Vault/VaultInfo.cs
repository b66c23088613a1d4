using System.Collections;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// A vault as the server cache holds it: its id, name and the URL pattern of its server.
	/// </summary>
	public class VaultInfo : ICacheable
	{
		public VaultInfo(string id, string name, string vaultUrlPattern)
		{
			Id = id;
			Name = name;
			VaultUrlPattern = vaultUrlPattern;
		}

		public string Id { get; }

		public string Name { get; }

		public string VaultUrlPattern { get; }

		public static ArrayList GetKey(string id)
		{
			return new ArrayList { nameof(VaultInfo), id };
		}

		/// <summary>The vault read from its table, or null when no vault has that id.</summary>
		public static VaultInfo GetInstance(string id, InnovatorDatabase db)
		{
			var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.String, id } };
			using IInnovatorDataSet rs = db.ExecuteSelectCommand("SELECT [NAME],[VAULT_URL_PATTERN] FROM " + db.GetTableName("Vault") + " WHERE [ID]=@id", parameters);
			return rs.Eof ? null : new VaultInfo(id, rs.GetValue<string>("NAME"), rs.GetValue<string>("VAULT_URL_PATTERN"));
		}

		internal static CacheItemTypeRegion GetItemTypeDependencies()
		{
			return new CacheItemTypeRegion(new[] { "Vault" });
		}

		public string[] GetGuidsItemDependsOn()
		{
			return new[] { Id };
		}
	}
}
