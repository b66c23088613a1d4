using Aras.Mediator;

namespace Aras.Server.Lorrelin.Feeds.FeedTypeHelper;

/// <summary>
/// Handler responsible for calculating the depth of a file and item.
/// </summary>
internal sealed class GetDepthsStringHandler : IActionHandler<GetDepthsString, string>
{
	/// <inheritdoc/>
	public string Invoke(GetDepthsString action)
	{
		var IsItemDepthRequired = action.IsItemDepthRequired;
		var IsFileDepthRequired = action.IsFileDepthRequired;

		// Each field name carries a leading comma because the result is appended straight after an
		// existing select field. The result is empty when neither flag is set.
		var depths = string.Empty;
		if (IsItemDepthRequired)
		{
			depths += ",item_selection_depth";
		}

		if (IsFileDepthRequired)
		{
			depths += ",file_selection_depth";
		}

		return depths;
	}
}
