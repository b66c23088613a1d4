/*
 * Mediator action carrying one workflow activity element; its handler answers with a
 * StringBuilder.
 */
using System.Text;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record GetAssignedWorkflowActivitiesXmlForGrid(
    XmlElement WorkflowActivity)
    : IAction<StringBuilder>;
