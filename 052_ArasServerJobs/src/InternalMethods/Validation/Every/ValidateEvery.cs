/*
 * Mediator action pairing an 'every' value with its classification, both as strings.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.Every;

internal sealed record ValidateEvery(string Every, string Classification) : IAction;
