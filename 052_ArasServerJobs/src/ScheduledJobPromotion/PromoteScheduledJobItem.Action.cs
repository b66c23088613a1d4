/*
 * Action asking for one scheduled job to move into a new state.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.ScheduledJobPromotion;

internal sealed record PromoteScheduledJobItem(
  string ScheduledJobId,
  string NewState
) : IAction;
