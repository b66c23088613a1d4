/*
 * Immutable request record that holds one XML item element and is typed as IAction<bool>, so it
 * yields a boolean result.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetAllGenerationsValue(XmlElement Item) : IAction<bool>;
