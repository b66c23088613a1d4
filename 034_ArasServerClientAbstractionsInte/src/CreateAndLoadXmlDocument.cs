/*
 * Immutable mediator request carrying one string, declared to yield an XmlDocument result.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record CreateAndLoadXmlDocument(
	string InDom
) : IAction<XmlDocument>;
