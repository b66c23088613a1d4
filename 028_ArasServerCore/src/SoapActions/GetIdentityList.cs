using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.SoapActions;

/// <summary>
/// Retrieve identity list on the server.
/// </summary>
[SoapAction("GetIdentityList")]
internal sealed record GetIdentityList(
    XmlDocument InDom,
    XmlDocument OutDom
) : IAction;
