/*
 * Mediator request bundling two XmlDocument values and an untyped object, declaring no result.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetArasMainWindowInfoMain(
	XmlDocument InDom,
	XmlDocument OutDom,
	object EventData
) : IAction;
