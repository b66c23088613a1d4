/*
 * Appends one text element to the end of the document's root element. The element is built through
 * the CreateTextElement action and holds the given value, so the document must already have a root
 * element.
 */
using System.Xml;
using Aras.Mediator;
using CreateTextElement = Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.CreateTextElement;


namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
  internal sealed class AppendTextNodeHandler : IActionHandler<AppendTextNode>
  {
    private readonly IActionProcessor _actionProcessor;

    public AppendTextNodeHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(AppendTextNode action)
    {
      XmlDocument document = action.Document;
      string textNodeValue = action.Value;
      XmlElement textElement = _actionProcessor.Process(new CreateTextElement(document));
      // InnerText stores the value as character data, so markup characters in it are not parsed as
      // XML.
      textElement.InnerText = textNodeValue;
      document.DocumentElement.AppendChild(textElement);
    }
  }
}
