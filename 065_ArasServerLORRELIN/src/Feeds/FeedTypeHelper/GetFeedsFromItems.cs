using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Feeds.FeedTypeHelper;

/// <summary>
/// An action for getting feeds from items.
/// </summary>
/// <param name="GetItem">The get item action processor.</param>
/// <param name="Ids">Items ids.</param>
/// <param name="IsItemDepthRequired">Flag which indicates whether item depth is required.</param>
/// <param name="IsFileDepthRequired">Flag which indicates whether file depth is required.</param>
internal sealed record GetFeedsFromItems(
	IGetItem GetItem,
	string Ids,
	bool IsItemDepthRequired,
	bool IsFileDepthRequired) : IAction<XmlDocument>;

/// <summary>
/// Handler responsible for getting feeds from items.
/// </summary>
internal sealed class GetFeedsFromItemsHandler : IActionHandler<GetFeedsFromItems, XmlDocument>
{
	private readonly IActionProcessor _actionProcessor;

	/// <summary>
	/// {0} takes the escaped ids inside an 'in' condition. {1} takes the depth string, which must
	/// be empty or start with a comma to extend the select list.
	/// </summary>
	private const string RequestTemplate = @"<Item type='DiscussionDefinition' select='item_config_id{1}' action='get'>
				<item_config_id condition='in'>{0}</item_config_id>
				<Relationships>
					<Item type='Feed' select='reference, feed_type, source_id, polysource_type_name' action='get'>
						<Relationships>
							<Item type='FileSelector' select='reference' action='get' />
						</Relationships>
					</Item>
				</Relationships>
			</Item>";

	public GetFeedsFromItemsHandler(IActionProcessor actionProcessor)
	{
		_actionProcessor = actionProcessor;
	}
	
	/// <inheritdoc/>
	public XmlDocument Invoke(GetFeedsFromItems action)
	{
		var GetItem = action.GetItem;
		var Ids = action.Ids;
		var IsItemDepthRequired = action.IsItemDepthRequired;
		var IsFileDepthRequired = action.IsFileDepthRequired;

		var depths = _actionProcessor.Process(new GetDepthsString(IsItemDepthRequired, IsFileDepthRequired));
		// Escaping stops characters such as < or & in Ids from altering the request XML. The
		// comma-separated id list itself is passed through unchanged.
		var itemReq = string.Format(CultureInfo.InvariantCulture, RequestTemplate, System.Security.SecurityElement.Escape(Ids), depths);
		return _actionProcessor.Process(new GetFeedsHelper(GetItem, itemReq));
	}
}
