/*
 * Mediator request pairing an XmlDocument with an XmlElement, declared to yield an XmlElement.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record SetMetadataDates(
	XmlDocument OutDom,
	XmlElement ResultItemsElement
) : IAction<XmlElement>;
