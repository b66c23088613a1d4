using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Feeds.FeedTypeHelper;

/// <summary>
/// An action for a helper that gets condensed feed data.
/// </summary>
/// <param name="GetItem">The get item action processor.</param>
/// <param name="ItemReq">The item request.</param>
internal sealed record GetFeedsHelper(
	IGetItem GetItem,
	string ItemReq) : IAction<XmlDocument>;

/// <summary>
/// Handler responsible for a helper that gets condensed feed data.
/// </summary>
internal sealed class GetFeedsHelperHandler : IActionHandler<GetFeedsHelper, XmlDocument>
{
	/// <inheritdoc/>
	public XmlDocument Invoke(GetFeedsHelper action)
	{
		var GetItem = action.GetItem;
		var itemReq = action.ItemReq;

		var outDoc = BaseXml.CreateNewXMLDocument();
		var req = BaseXml.CreateNewXMLDocument(itemReq);
		// GetItem writes its result into outDoc rather than returning it, so the caller receives
		// this freshly created document.
		GetItem.GetItem(req, outDoc);

		return outDoc;
	}
}
