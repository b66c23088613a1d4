using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Hands out the next value of a Sequence item, found by the id or name of the request item.
	/// </summary>
	public interface ISequence
	{
		/// <summary>The value, or a fault when it cannot be had, is written into responseDom.</summary>
		void GetNextSequence(XmlDocument itemDom, XmlDocument responseDom);
	}
}
