/*
 * Mediator request carrying two strings, declared to yield a string result, compared by value.
 */
using Aras.Mediator;


namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetVariable(
	string Name,
	string SuperDefaultValue
) : IAction<string>;
