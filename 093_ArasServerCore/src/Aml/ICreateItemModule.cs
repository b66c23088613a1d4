using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// Adds the items of an AML request; the result is written into the response document.
	/// </summary>
	public interface ICreateItemModule
	{
		void CreateItem(XmlDocument inDom, XmlDocument outDom);
	}
}
