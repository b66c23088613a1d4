/*
 * Mediator request carrying input and output XML documents, tagged with GetItemWhereUsed SOAP and
 * item action names.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.WhereUsed.Abstractions.Internal;

[SoapAction( "GetItemWhereUsed" )]
[ItemAction( "getItemWhereUsed" )]
public sealed record GetItemWhereUsed( XmlDocument InDom, XmlDocument OutDom ) : IAction;
