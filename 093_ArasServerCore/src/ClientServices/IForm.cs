using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Form services: rebuilds the database view of the form item in inDom.</summary>
	public interface IForm
	{
		void RebuildViewInternal(XmlDocument inDom, XmlDocument outDom);
	}
}
