namespace Aras.Server.Core
{
	/// <summary>
	/// Property definitions of item types through the server cache; a missing property gives null.
	/// </summary>
	public interface ICacheProperties
	{
		PropertiesList GetPropertiesList(string sourceId);

		PropertyInfo GetPropertyInfoById(string sourceId, string propId);

		PropertyInfo GetPropertyInfo(string sourceId, string propName);

		PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName, string languageCode);
	}
}
