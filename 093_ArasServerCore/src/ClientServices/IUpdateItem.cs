using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Applies the update request in inDom and writes the saved item or the fault into outDom.</summary>
	public interface IUpdateItem
	{
		void UpdateItem(XmlDocument inDom, XmlDocument outDom);
	}
}
