using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The "skip" item action: leaves the item in inDom itself untouched and applies the actions of
	/// its relationships, the answer going to outDom.
	/// </summary>
	public interface ISkipItemModule
	{
		void SkipItem(XmlDocument inDom, XmlDocument outDom);
	}
}
