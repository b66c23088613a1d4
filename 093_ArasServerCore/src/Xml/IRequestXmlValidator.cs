using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>Checks a request document before it is run; throws when the request is not allowed.</summary>
	public interface IRequestXmlValidator
	{
		void Validate(XmlDocument requestXml);
	}
}
