/*
 * Immutable action record bundling a database connection with an XML element and XML document,
 * both named as outputs.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed record ProcessCompletedAndHangedTxns(InnovatorDatabase OriginalConnection, XmlElement OutResultElement, XmlDocument OutDom) : IAction;
