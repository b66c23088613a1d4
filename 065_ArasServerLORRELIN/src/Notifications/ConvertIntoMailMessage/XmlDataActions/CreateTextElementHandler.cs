/*
 * Creates an unattached "text" element owned by the given document, and callers append it
 * themselves.
 */
using System.Xml;
using Aras.Mediator;


namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
  internal sealed class CreateTextElementHandler : IActionHandler<CreateTextElement, XmlElement>
  {
    public XmlElement Invoke(CreateTextElement action)
    {
      return action.Document.CreateElement("text");
    }
  }
}
