namespace Aras.Server.Core
{
	/// <summary>Lists with their values, through the server cache.</summary>
	public interface ICacheList
	{
		/// <summary>The list whose id (CriteriaType.Id) or name (any other criteria) is the value; ArgumentException when none is.</summary>
		ListInfo GetList(string value, CriteriaType criteria);

		/// <summary>The list a property's data source (a list id) names; null when none does.</summary>
		ListInfo GetList(string dataSource);
	}
}
