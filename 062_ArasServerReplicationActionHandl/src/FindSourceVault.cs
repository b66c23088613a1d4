/*
 * Carries an XML item node, a file id and an initiating event as a mediator action whose result is
 * a string.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed record FindSourceVault(XmlNode Item, string FileId, string InitiatingEvent) : IAction<string>;
}
