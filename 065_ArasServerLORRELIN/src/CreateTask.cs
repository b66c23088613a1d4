/*
 * Immutable record holding user data and a rule name, typed as IAction with a string result.
 */
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record CreateTask(string UserData, string RuleName) : IAction<string>;
