using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>Fills the document with the settings the client uses to check for product updates.</summary>
	public interface IVersionConfig
	{
		void GetCheckUpdateInfo(XmlDocument updateInfoDoc);
	}
}
