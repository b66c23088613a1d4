/*
 * Immutable mediator request holding two strings, declared to yield an XmlDocument result.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetPreferenceForWorld(
	string PrefItName,
	string ItemSelectProperty
) : IAction<XmlDocument>;
