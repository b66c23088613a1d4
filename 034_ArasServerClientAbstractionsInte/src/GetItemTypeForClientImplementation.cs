/*
 * Action record holding only an Id string, typed as IAction of XmlElement and carrying no SOAP
 * action attribute.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetItemTypeForClientImplementation(string Id) : IAction<XmlElement>;
