/*
 * Action message with a list of source strings and one action name, declared to yield a bool.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
  internal sealed record IsHistoryEventsHasAction(List<string> Source, string Action) : IAction<bool>;
}
