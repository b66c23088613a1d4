/*
 * Mediator action carrying an input and an output XML document; its handler returns a string.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record GetAssignedWorkflowActivities(XmlDocument InDom, XmlDocument OutDom) : IAction<string>;
