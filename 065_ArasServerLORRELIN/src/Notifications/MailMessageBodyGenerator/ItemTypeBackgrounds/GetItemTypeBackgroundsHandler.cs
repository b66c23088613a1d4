/*
 * Maps each item-type key to a background colour. The style of the first
 * ITPresentationConfiguration related item is converted to hex by the processor. White is used
 * when there is no configuration, the style is empty, or the conversion gives null.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;


namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.ItemTypeBackgrounds
{
  internal sealed class GetItemTypeBackgroundsHandler : IActionHandler<GetItemTypeBackgrounds, Dictionary<string, string>>
  {
    private const string DefaultColor = "#FFFFFF";

    private readonly IActionProcessor _actionProcessor;

    public GetItemTypeBackgroundsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public Dictionary<string, string> Invoke(GetItemTypeBackgrounds action)
    {
      Dictionary<string, Item> itemTypeItems = action.ItemTypeItems;
      // Capacity equals the input count because each entry yields exactly one colour.
      var itemTypeBackgrounds = new Dictionary<string, string>(itemTypeItems.Count);
      foreach (KeyValuePair<string, Item> kvp in itemTypeItems)
      {
        string color = null;
        Item itemTypeConfigs = kvp.Value.getRelationships("ITPresentationConfiguration");
        if (itemTypeConfigs.getItemCount() > 0)
        {
          string style = itemTypeConfigs.getItemByIndex(0).getRelatedItem().getProperty("style");
          if (!string.IsNullOrEmpty(style))
          {
            color = _actionProcessor.Process(new ConvertStyleToHexColor(style));
          }
        }

        itemTypeBackgrounds.Add(kvp.Key, color ?? DefaultColor);
      }

      return itemTypeBackgrounds;
    }
  }
}
