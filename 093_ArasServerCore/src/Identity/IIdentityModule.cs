using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// Identity look-ups for the current request.
	/// </summary>
	public interface IIdentityModule
	{
		/// <summary>The name of the identity that identityName stands for on the item.</summary>
		string GetSystemIdentity(string identityName, XmlElement item);

		/// <summary>The id of the user's alias identity.</summary>
		string GetIdentityIdByUserId(string userId);

		/// <summary>The user's alias identity ids, comma separated; an empty user id means the logged-on user.</summary>
		string GetUserAliases(string userId);
	}
}
