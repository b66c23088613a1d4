/*
 * Declares immutable request records for a mediator: three name a result type (Item, bool,
 * InnovatorDataSet) and two return nothing, and each only holds the values given to its
 * constructor.
 */
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetOwnerIdentity(XmlElement RequestItem) : Mediator.IAction<Item> { }

    internal sealed record UserIsMemberOfIdentity(Item DefaultIdentityInstance) : Mediator.IAction<bool> { }
    
    internal sealed record AddHistoryNotificationTaskAction(
        XmlDocument InDom, 
        XmlDocument OutDom) : Mediator.IAction
    {
    }

    internal sealed record GetDataFromDbForAddHistoryNotificationTask(
        string ActionName, 
        string HistoryId) : Mediator.IAction<InnovatorDataSet>
    {
    }

    /// <summary>
    /// Takes the same ActionName and HistoryId fields as the record above, plus a data set and an
    /// output document.
    /// </summary>
    internal sealed record ParseHistoryEvents(
        IInnovatorDataSet DataSet, 
        string ActionName, 
        string HistoryId, 
        XmlDocument OutDom) : Mediator.IAction
    {
    }
}
