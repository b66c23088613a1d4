using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Runs the server method named by the action of the item in the request.</summary>
	public interface IApplyMethod
	{
		void ApplyMethodInternal(XmlDocument requestDom, XmlDocument responseDom);

		/// <summary>Runs the method the request names, with the caller's permissions checked.</summary>
		void Apply(XmlDocument requestDom, XmlDocument responseDom);
	}
}
