/*
 * Mediator request carrying input and output XML documents, tagged with GetAffectedItems SOAP and
 * item action names.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.WhereUsed.Abstractions.Internal;

[SoapAction( "GetAffectedItems" )]
[ItemAction( "getAffectedItems" )]
public sealed record GetAffectedItems( XmlDocument InDom, XmlDocument OutDom ) : IAction;
