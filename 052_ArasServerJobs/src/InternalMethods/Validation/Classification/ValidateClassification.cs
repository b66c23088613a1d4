/*
 * Mediator action carrying the classification string to be checked.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.Classification;

internal sealed record ValidateClassification(string Classification) : IAction;
