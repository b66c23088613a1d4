/*
 * Action record tagged with the CloneForm SOAP action name, holding an input and an output
 * XmlDocument.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("CloneForm")]
internal sealed record CloneForm (
XmlDocument InDom,
XmlDocument OutDom)
: IAction;
