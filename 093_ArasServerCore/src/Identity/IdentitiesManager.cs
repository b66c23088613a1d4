using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.Security
{
	/// <summary>
	/// The identities a user acts as: the user's alias identities, World (every user's identity) and
	/// every identity that holds one of them as a member, directly or through other identities.
	/// </summary>
	public sealed class IdentitiesManager
	{
		private IdentitiesManager(IEnumerable<string> aliasIdentitiesList, IEnumerable<string> allIdentitiesList)
		{
			AliasIdentitiesList = aliasIdentitiesList.ToList();
			AllIdentitiesList = allIdentitiesList.ToList();
		}

		public IReadOnlyCollection<string> AliasIdentitiesList { get; }

		public IReadOnlyCollection<string> AllIdentitiesList { get; }

		/// <summary>The ids as a quoted SQL list, such as 'A','B'.</summary>
		public string AllIdentitiesSqlList => string.Join(",", AllIdentitiesList.Select(id => "'" + id.Replace("'", "''") + "'"));

		public static IdentitiesManager Create(IEnumerable<string> aliasIdentitiesList, IEnumerable<string> allIdentitiesList)
		{
			return new IdentitiesManager(aliasIdentitiesList, allIdentitiesList);
		}

		/// <summary>Reads the user's Alias rows and adds World, then climbs the Member rows until no new identity comes.</summary>
		public static IdentitiesManager Create(IInnovatorDatabase db, ICacheIdentity cacheIdentity, string userId)
		{
			var parameters = new InnovatorDBCommandParameterCollection { { "@user", InnovatorDataType.String, userId } };
			var aliases = ReadIds(db, "SELECT RELATED_ID FROM " + db.GetTableName("Alias") + " WHERE SOURCE_ID=@user", parameters);
			var found = new HashSet<string>(aliases);
			var level = found.Add(SysIdentities.World) ? aliases.Append(SysIdentities.World).ToList() : aliases;
			var all = new List<string>(level);
			while (level.Count > 0)
			{
				var memberOf = new InnovatorDBCommandParameterCollection();
				var names = new List<string>();
				foreach (var id in level)
				{
					names.Add("@p" + names.Count);
					memberOf.Add(names[^1], InnovatorDataType.String, id);
				}
				level = ReadIds(db, "SELECT SOURCE_ID FROM " + db.GetTableName("Member") + " WHERE RELATED_ID IN (" + string.Join(",", names) + ")", memberOf)
					.Where(found.Add).ToList();
				all.AddRange(level);
			}
			return new IdentitiesManager(aliases, all);
		}

		private static List<string> ReadIds(IInnovatorDatabase db, string sql, InnovatorDBCommandParameterCollection parameters)
		{
			var ids = new List<string>();
			using var rs = db.ExecuteSelectCommand(sql, parameters);
			while (!rs.Eof)
			{
				ids.Add(System.Convert.ToString(rs[0], System.Globalization.CultureInfo.InvariantCulture));
				rs.MoveNext();
			}
			return ids;
		}
	}
}
