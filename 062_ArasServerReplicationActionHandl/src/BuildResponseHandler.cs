/*
 * Appends one summary Item element of type ReplicationTxn to the caller's result element. The
 * element carries four counts as attributes: transactions needing processing, processed, locked by
 * others and failed. The locked-by-others count comes from a nested HowManyLockedByOthers action
 * run through the action processor; the other counts come straight from the action.
 */
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using IOM = Aras.IOM;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Handler for action <see cref="BuildResponse"/>.
/// </summary>
internal sealed class BuildResponseHandler : IActionHandler<BuildResponse>
{
    private readonly IActionProcessor _actionProcessor;

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildResponseHandler"/> class.
    /// </summary>
    /// <param name="actionProcessor">Provides means to invoke action handlers.</param>
    public BuildResponseHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    // <inheritdoc>
    public void Invoke(BuildResponse action)
    {
        IOM.Item txns = action.Txns;
        XmlNode resultElem = action.OutResultElement;
        // A null or empty transactions item gives 0 without calling getItemCount; a collection of
        // 3 items gives need_processing="3".
        int cnt = txns == null || txns.isEmpty() ? 0 : txns.getItemCount();
        // The element is created by the result element's own document so that it can be appended
        // to that element at the end.
        XmlElement elRefTxn = resultElem.OwnerDocument.CreateElement("Item");
        elRefTxn.SetAttribute("type", "ReplicationTxn");
        elRefTxn.SetAttribute("need_processing", cnt.ToString(CultureInfo.InvariantCulture));
        elRefTxn.SetAttribute("processed", action.ProcessedTransactionsCount.ToString(CultureInfo.InvariantCulture));
        elRefTxn.SetAttribute("locked_by_others", _actionProcessor.Process<int>(new HowManyLockedByOthers(txns)).ToString(CultureInfo.InvariantCulture));
        elRefTxn.SetAttribute("failed", action.FailedTxns.ToString(CultureInfo.InvariantCulture));
        resultElem.AppendChild(elRefTxn);
    }
}
