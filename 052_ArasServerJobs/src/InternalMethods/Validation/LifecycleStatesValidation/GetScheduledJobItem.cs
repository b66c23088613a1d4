/*
 * Mediator action carrying an item id, answered with an IOM Item.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.LifecycleStatesValidation;

internal sealed record GetScheduledJobItem(string Id) : IAction<Item>;
