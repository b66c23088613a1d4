/*
 * Looks up an activity's path by its name and packs the first matching row into a
 * PathToCompleteInfo. It returns null when there is no row.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting;
using DataSetActivityAssignmentModel = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting.DataAccess.GetPathToCompleteDataSet;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Paths.Getting
{
  /// <summary>
  /// Represents a handler for processing actions to get the path to complete.
  /// </summary>
  internal sealed class GetPathToCompleteHandler : IActionHandler<GetPathToComplete, PathToCompleteInfo>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="GetPathToCompleteHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public GetPathToCompleteHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public PathToCompleteInfo Invoke(GetPathToComplete action)
    {
      var pathToCompleteDataSet = _actionProcessor.Process(new DataSetActivityAssignmentModel(action.ActivityId, action.PathToComplete));

      if (pathToCompleteDataSet.Eof)
      {
        // A null result means no path by that name exists for the activity.
        return null;
      }

      // Columns 0 and 2 are read as strings. The column positions used here must match the query
      // behind the data set.
      var pathToCompleteId = pathToCompleteDataSet.GetValue<string>(0);
      // Columns 1 and 3 are read with a null default and then turned into strings, so a null
      // database value stays null instead of failing.
      var pathToCompleteIsDefault = pathToCompleteDataSet[1, null]?.ToString();
      var pathToCompleteModId = pathToCompleteDataSet.GetValue<string>(2);
      var pathToCompleteIsOverride = pathToCompleteDataSet[3, null]?.ToString();

      // The requested path name is passed through unchanged as the last argument, not read from
      // the row.
      return new PathToCompleteInfo(pathToCompleteId, pathToCompleteIsDefault, pathToCompleteModId, pathToCompleteIsOverride, action.PathToComplete);
    }

    #endregion public methods
  }
}
