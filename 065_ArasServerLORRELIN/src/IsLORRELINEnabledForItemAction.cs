namespace Aras.Server.LORRELIN;

using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

/// <summary>
/// Represents a command to check the LORRELIN enabled or not.
/// </summary>
/// <param name="InDom">Request document.</param>
/// <param name="OutDom">Response document.</param>
internal sealed record IsLORRELINEnabledForItemAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
