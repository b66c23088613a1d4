/*
 * Turns the raw path-method data set into a sequence of method names by dispatching the
 * data-access query and projecting the "name" column of each row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths.Running.Methods
{
  internal sealed class GetWorkflowProcessPathMethodsNamesHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.GetWorkflowProcessPathMethodsNames, IEnumerable<string>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetWorkflowProcessPathMethodsNamesHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<string> Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.GetWorkflowProcessPathMethodsNames action)
    {
      IInnovatorDataSet rs = _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.DataAccess.GetWorkflowProcessPathMethodsDataSet(action.PathId, action.MethodType));
      // An empty result gives null rather than an empty sequence, and RunPathMethods checks for
      // that null to skip a path with no methods.
      if (rs.Eof)
        return null;

      // Select is deferred, so names are read from the data set only as the caller enumerates
      // them.
      return rs.Enumerate().Select(row => row.GetValue<string>("name"));
    }
  }
}
