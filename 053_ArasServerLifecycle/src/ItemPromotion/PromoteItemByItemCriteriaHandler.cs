/*
 * Promotes the items matched by a criteria to a target lifecycle state, giving the item type's
 * OnPromote event a chance to do the work first. An Item element is built that names the type and
 * carries the criteria as an id, idlist or where attribute. It is passed, with an empty result
 * document and the event arguments, to an action made by the lifecycle events factory and run
 * through the action processor. If that action reports the promotion as handled, nothing else
 * happens. Otherwise the default promotion action is processed with the same values.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Events;

namespace Aras.Server.Lifecycle.ItemPromotion;

internal sealed class PromoteItemByItemCriteriaHandler : IActionHandler<PromoteItemByItemCriteria>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IItemTypeLifecycleEventsActionFactory _itemTypeLifecycleEventsActionFactory;

    public PromoteItemByItemCriteriaHandler(
        IActionProcessor actionProcessor, 
        IItemTypeLifecycleEventsActionFactory itemTypeLifecycleEventsActionFactory)
    {
        _actionProcessor = actionProcessor;
        _itemTypeLifecycleEventsActionFactory = itemTypeLifecycleEventsActionFactory;
    }

    public void Invoke(PromoteItemByItemCriteria action)
    {
        var itemType = action.ItemType;
        ItemCriteria itemCriteria = action.ItemCriteria;
        string toState = action.ToState;
        string comments = action.Comments;
        
        // Invariant culture keeps the formatting independent of the server locale; the type name
        // goes into the attribute unescaped.
        string itemXml = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "<Item type='{0}' />",
            itemType.Name);
        XmlDocument xmlDom = BaseXml.CreateNewXMLDocument();
        xmlDom.LoadXml(itemXml);
        SetCriteriaWhere(xmlDom.DocumentElement, itemCriteria);

        var eventData = new OnPromoteEventArgs(
            itemType,
            itemCriteria,
            toState,
            comments,
            (itemType, itemCriteria, toState, comments) =>
            {
                _actionProcessor.Process(new PromoteItemDefaultImplementation(itemType, itemCriteria, toState, comments));
            });

        var onPromoteAction = _itemTypeLifecycleEventsActionFactory.CreateOnPromoteAction(
            itemType, 
            xmlDom, 
            BaseXml.CreateNewXMLDocument(), 
            Core.Abstractions.Internal.EventSpecificData.OnPromote, 
            eventData);
        // A true result means the event took care of the promotion, so returning here keeps the
        // default implementation from running a second time.
        bool isHandled = _actionProcessor.Process(onPromoteAction);
        if (isHandled)
            return;

        _actionProcessor.Process(new PromoteItemDefaultImplementation(
            itemType,
            itemCriteria,
            toState,
            comments));
    }

    /// <summary>
    /// Maps the criteria type to one attribute on the element, for example Id with value "A1" gives
    /// &lt;Item type='Part' id='A1' /&gt;; SqlClause and unrecognised types add nothing, leaving
    /// the element without a filter.
    /// </summary>
    private static void SetCriteriaWhere(XmlElement item, ItemCriteria criteria)
    {
        switch (criteria.CriteriaType)
        {
            case ItemCriteriaType.Id:
                item.SetAttribute("id", criteria.CriteriaValue);
                break;
            case ItemCriteriaType.IdList:
                item.SetAttribute("idlist", criteria.CriteriaValue);
                break;
            case ItemCriteriaType.WhereClause:
                item.SetAttribute("where", criteria.CriteriaValue);
                break;
            case ItemCriteriaType.SqlClause:
            default:
                break;
        }
    }
}
