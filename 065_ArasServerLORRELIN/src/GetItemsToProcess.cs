/*
 * Wraps one XmlDocument as an IAction whose type argument is a nullable XmlNodeList.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetItemsToProcess(XmlDocument Document) : IAction<XmlNodeList?>;
