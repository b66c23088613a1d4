/*
 * Mediator action keyed by an array of ids, whose handler returns an IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments.DataAccess;

public sealed record GetActivityAssignmentsTemplatesDataSet(string[] Ids) : IAction<IInnovatorDataSet>;
