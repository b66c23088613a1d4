/*
 * Mediator action with no result that carries an activity element, a related id, a sort order and
 * a data set.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments;

public sealed record CreateActivityAssignmentCopy(
    XmlElement Activity,
    string RelatedId,
    int SortOrder,
    IInnovatorDataSet Rs) : IAction;
