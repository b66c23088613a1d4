using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage;

/// <exclude />
internal sealed record PopulateSecureMessage(XmlDocument InDom) : IAction;
