/*
 * Sealed record implementing IAction that carries a single input XmlDocument and no output
 * document.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Conversion.Activities;

public sealed record SendOnCreateTaskNotification(XmlDocument InDom) : IAction;
