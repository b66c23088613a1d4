/*
 * Mediator action carrying an end-schedule string with the already parsed start DateTime.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.EndScheduleOn;

internal sealed record ValidateEndScheduledOn(string EndScheduleOnString, DateTime StartScheduleOn) : IAction;
