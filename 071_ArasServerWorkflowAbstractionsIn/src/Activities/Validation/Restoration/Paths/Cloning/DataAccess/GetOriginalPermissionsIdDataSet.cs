/*
 * Action record holding one activity id, typed as IAction over IInnovatorDataSet, with value-based
 * equality.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning.DataAccess;

public sealed record GetOriginalPermissionsIdDataSet(string ActivityId) : IAction<IInnovatorDataSet>;
