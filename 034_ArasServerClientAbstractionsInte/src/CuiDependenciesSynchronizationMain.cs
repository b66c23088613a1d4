/*
 * Action record wrapping one input XmlDocument, with no output document and no SOAP action
 * attribute.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record CuiDependenciesSynchronizationMain (XmlDocument InDom)
    : IAction;
