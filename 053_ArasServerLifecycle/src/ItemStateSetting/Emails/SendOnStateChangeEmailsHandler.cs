/*
 * Registers the emails bound to a new lifecycle state, and optionally a transition, for a set of
 * items with the current transaction. If the transaction refuses the registration, a server fault
 * naming the item type is thrown.
 */
using System;

using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Emails;

namespace Aras.Server.Lifecycle.ItemStateSetting.Emails;

internal sealed class SendOnStateChangeEmailsHandler : IActionHandler<SendOnStateChangeEmails>
{
    private readonly ITransaction _transaction;
    private readonly IErrorLookup _errorLookup;

    public SendOnStateChangeEmailsHandler(ITransaction transaction, IErrorLookup errorLookup)
    {
        _transaction = transaction;
        _errorLookup = errorLookup;
    }

    public void Invoke(SendOnStateChangeEmails action)
    {
        string newStateId = action.NewStateId;
        string transitionId = action.TransitionId; 
        string itemTypeName = action.ItemTypeName;
        var idlist = action.IdList;
        // A null state id means there is nothing to send, so the method returns without touching
        // the transaction.
        if (newStateId != null)
        {
            // A null transition id is passed on as an empty string.
            string coid = String.IsNullOrEmpty(transitionId) ? String.Empty : transitionId;
            // The item is described inline, for example type Part with ids A and B gives <Item
            // type='Part' idlist='A,B'/>; a false result means the registration failed.
            if (!this._transaction.TransactionAddPromoteEmail(newStateId, coid, "<Item type='" + itemTypeName + "' idlist='" + String.Join(",", idlist) + "'/>"))
            {
                // The fault document carries a general server fault code and a localized message
                // built from the item type name.
                XmlDocument errorDoc = Core.BaseXml.CreateNewXMLDocument();
                string sMsg = _errorLookup.Lookup("SetItemState_FailedGetItemTypeDetail", itemTypeName);
                Core.Soap.SetErrorMessage(errorDoc, Core.FaultCodes.Aras_GeneralServerFault, sMsg);
                throw new Core.InnovatorServerException(errorDoc);
            }
        }
    }
}
