/*
 * Immutable action message that carries a history id and the XML document for output.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
  internal sealed record CreateNotificationTask(string HistoryId, XmlDocument OutDom) : IAction;
}
