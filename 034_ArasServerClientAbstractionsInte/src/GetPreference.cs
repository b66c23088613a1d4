/*
 * Mediator request carrying one string name, declared to yield an XmlDocument result.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetPreference(
	string PrefItName
) : IAction<XmlDocument>;
