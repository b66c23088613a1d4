/*
 * Action message keyed by a history id, declared as an action that yields an XmlElement.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
  internal sealed record GetHistorySecureMessage(string HistoryId): IAction<XmlElement>;
}
