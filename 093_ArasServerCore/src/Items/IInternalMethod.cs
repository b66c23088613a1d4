using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// A server method written in the server's own code: it reads the request item from inDom and
	/// writes its SOAP answer (result or fault) to outDom.
	/// </summary>
	public interface IInternalMethod
	{
		/// <summary>Runs the method; eventData carries the data of the event that called it, if any.</summary>
		void Main(XmlDocument inDom, XmlDocument outDom, object eventData);
	}
}
