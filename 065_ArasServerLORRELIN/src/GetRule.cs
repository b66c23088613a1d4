/*
 * Immutable record holding only a rule name, typed as IAction with an Aras Item result.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetRule(string RuleName): IAction<Item>;
