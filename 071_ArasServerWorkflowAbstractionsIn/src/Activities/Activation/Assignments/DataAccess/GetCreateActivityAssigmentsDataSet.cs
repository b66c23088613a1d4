/*
 * Data-access request keyed by an activity id whose result is a raw IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.DataAccess;

public sealed record GetCreateActivityAssigmentsDataSet(string ActivityId) : IAction<IInnovatorDataSet>;
