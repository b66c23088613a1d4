using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Runs the SOAP action of a client request (ApplyItem, ApplyAML, ...) and writes its result
	/// into the response document.
	/// </summary>
	public interface IApplySoapAction
	{
		void Apply(string soapAction, XmlDocument requestDom, XmlDocument responseDom, bool isRootAction);
	}
}
