/*
 * Mediator action record whose only field is an Innovator instance.
 */
using Aras.Mediator;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

internal sealed record UpdateLastDigestDatePreference(Innovator Innovator) : IAction;
