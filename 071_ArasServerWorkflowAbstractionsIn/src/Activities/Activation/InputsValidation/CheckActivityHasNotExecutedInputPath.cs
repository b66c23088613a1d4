/*
 * A request keyed by one activity id whose result is a bool.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.InputsValidation;

public sealed record CheckActivityHasNotExecutedInputPath(string ActivityId) : IAction<bool>;
