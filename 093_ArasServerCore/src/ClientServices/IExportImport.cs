using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Copies the item that inDom names as a new item and writes the saved copy, or a fault, into outDom.</summary>
	public interface IExportImport
	{
		void CopyItem2Internal(XmlDocument inDom, XmlDocument outDom);
	}
}
