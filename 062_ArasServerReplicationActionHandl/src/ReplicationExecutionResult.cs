/*
 * Pairs an input and an output XML document as a mediator action with no result type, tagged with
 * the SOAP action name ReplicationExecutionResult.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Replication.ActionHandlers
{
  [SoapAction("ReplicationExecutionResult")]
  internal sealed record ReplicationExecutionResult(XmlDocument InDom, XmlDocument OutDom) : IAction;
}
