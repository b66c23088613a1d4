/*
 * Fetches at most one DiscussionTemplate, with its FeedTemplate and FileSelectorTemplate
 * relationships, for an item type and classification. The handler gets optional depth columns from
 * GetDepthsString, expands the classification into every ancestor path, and fills the request
 * template with the escaped values. GetFeedsHelper then runs the finished request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Feeds.FeedTypeHelper;

/// <summary>
/// An action for getting feed templates from items.
/// </summary>
/// <param name="GetItem">The get item action processor.</param>
/// <param name="ItemTypeId">The item type id.</param>
/// <param name="Classification">The item classification.</param>
/// <param name="IsItemDepthRequired">Flag which indicates whether item depth is required.</param>
/// <param name="IsFileDepthRequired">Flag which indicates whether file depth is required.</param>
internal sealed record GetFeedTemplatesFromItems(
	IGetItem GetItem,
	string ItemTypeId,
	string Classification,
	bool IsItemDepthRequired,
	bool IsFileDepthRequired) : IAction<XmlDocument>;

/// <summary>
/// Handler responsible for getting feed templates from items.
/// </summary>
internal sealed class GetFeedTemplatesFromItemsHandler : IActionHandler<GetFeedTemplatesFromItems, XmlDocument>
{
	private readonly IActionProcessor _actionProcessor;

	/// <summary>
	/// {0} takes the item type id, {1} the extra class_path alternatives and {2} the depth columns
	/// appended after id. A prefix sorts before its extensions, so descending order with maxRecords
	/// 1 returns the deepest matching path.
	/// </summary>
	private const string RequestTemplate = @"<Item type='DiscussionTemplate' select='id{2}' action='get' orderBy='class_path desc' maxRecords='1'>
				<source_id>{0}</source_id>
				<or>
					<class_path condition='is'>null</class_path>
					{1}
				</or>
				<Relationships>
					<Item type='FeedTemplate' select='reference, feed_type, source_id, polysource_type_name' action='get'>
						<Relationships>
							<Item type='FileSelectorTemplate' select='reference' action='get' />
						</Relationships>
					</Item>
				</Relationships>
			</Item>";

	public GetFeedTemplatesFromItemsHandler(IActionProcessor actionProcessor)
	{
		_actionProcessor = actionProcessor;
	}
	
	/// <inheritdoc/>
	public XmlDocument Invoke(GetFeedTemplatesFromItems action)
	{
		var GetItem = action.GetItem;
		var itemTypeId = action.ItemTypeId;
		var classification = action.Classification;
		var IsItemDepthRequired = action.IsItemDepthRequired;
		var IsFileDepthRequired = action.IsFileDepthRequired;
		
		// Yields "", ",item_selection_depth", ",file_selection_depth" or both joined, ready to
		// append to the select list.
		var depths = _actionProcessor.Process(new GetDepthsString(IsItemDepthRequired, IsFileDepthRequired));

		var classPaths = new List<string>();
		if (!string.IsNullOrEmpty(classification))
		{
			// Each segment adds one cumulative path: "A/B/C" yields "A", "A/B", "A/B/C".
			var clsArray = classification.Split('/');
			var levelIter = 0;
			foreach (var clsItem in clsArray)
			{
				if (classPaths.Any())
				{
					// One entry is added per iteration, so levelIter - 1 indexes the previous
					// path.
					classPaths.Add(classPaths[levelIter - 1] + "/" + clsItem);
				}
				else
				{
					classPaths.Add(clsItem);
				}

				levelIter++;
			}
		}

		// With no classification this is empty, and only templates whose class_path is null match.
		var clsForReq = classPaths.Aggregate(
			string.Empty, 
			(current, clsForReq) => current + "<class_path>" + System.Security.SecurityElement.Escape(clsForReq) + "</class_path>");

		var itemReq = string.Format(CultureInfo.InvariantCulture, RequestTemplate, System.Security.SecurityElement.Escape(itemTypeId), clsForReq, depths);
		// Returns whatever document the GetItem call fills in.
		return _actionProcessor.Process(new GetFeedsHelper(GetItem, itemReq));
	}
}
