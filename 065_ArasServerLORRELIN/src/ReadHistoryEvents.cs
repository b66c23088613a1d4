/*
 * Action message that bundles an IInnovatorDataSet with two lists of strings, one for feed history
 * events and one for feed template history events.
 */
using System.Collections.Generic;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
  internal sealed record ReadHistoryEvents(
    IInnovatorDataSet DataSet, 
    List<string> FeedHistoryEvents, 
    List<string> FeedTemplateHistoryEvents):IAction;
}
