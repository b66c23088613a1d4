/*
 * Mediator request wrapping one XmlDocument; its declared result type is a single string.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Users;

public sealed record GetUserId(XmlDocument InDom) : IAction<string>;
