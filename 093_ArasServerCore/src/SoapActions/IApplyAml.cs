using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Runs the AML request in inDom as the current user and writes the SOAP answer into outDom.
	/// </summary>
	public interface IApplyAml
	{
		void Apply(XmlDocument inDom, XmlDocument outDom);
	}
}
