/*
 * Appends a new child element, named by the action, to the email item and fills it with the item
 * returned by running the action's query as an AML get. A non-zero fault rolls back the
 * transactions and throws; any other fault leaves the child empty.
 */
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation;

namespace Aras.Server.Workflow.Activities.Emails.Sending.Preparation;

[ExcludeFromCodeCoverage]
internal sealed class PopulateEmailItemHandler : IActionHandler<PopulateEmailItem>
{
    private readonly IGetItem _getItem;
    private readonly ITransactionManager _transactionManager;
    private readonly IErrorLookup _errorLookup;

    public PopulateEmailItemHandler(
        IGetItem getItem,
        ITransactionManager transactionManager,
        IErrorLookup errorLookup)
    {
        _getItem = getItem;
        _transactionManager = transactionManager;
        _errorLookup = errorLookup;
    }

    public void Invoke(PopulateEmailItem action)
    {
        var emailItem = action.EmailItem;
        var requestDom = BaseXml.CreateNewXMLDocument();
        var resultDom = BaseXml.CreateNewXMLDocument();
        // The child is created and appended before the query runs, so it remains on the email item
        // even when the query later faults; the cast is needed because AppendChild returns an
        // XmlNode.
        var temp = emailItem.OwnerDocument.CreateElement(action.NewTagName);
        temp = (System.Xml.XmlElement)emailItem.AppendChild(temp);
        requestDom.LoadXml(action.Query);

        _getItem.GetItem(requestDom, resultDom);
        // A non-zero fault rolls back and throws with a readable message; a fault that is not
        // non-zero skips both branches and leaves the child element empty.
        if (Soap.HasNonZeroFault(resultDom))
        {
            _transactionManager.RollbackTransactions();
            throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, Soap.GetHumanReadableFaultMessage(resultDom));
        }

        if (!Soap.HasAnyFault(resultDom))
        {
            // ImportNode with deep set to true copies the whole response item into the email
            // item's document, because a node from resultDom cannot be appended there directly.
            temp.AppendChild(temp.OwnerDocument.ImportNode(Soap.GetNotNullResponseItem(resultDom, _errorLookup), true));
        }
    }
}
