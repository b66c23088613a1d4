/*
 * Reads the consolidate_ondelegate column of one Activity row by id and returns it as a boolean.
 * The table name comes from the cached Activity item type. A null-replacement function supplied by
 * the database layer substitutes a default when the column is null.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation
{
  /// <summary>
  /// Represents a handler for checking whether an activity requires consolidation.
  /// </summary>
  internal sealed class CheckActivityRequiresConsolidationHandler : IActionHandler<CheckActivityRequiresConsolidation, bool>
  {
    #region private protected members

    /// <summary>
    /// Represents a cacheItemType instance of <see cref="ICacheItemType"/>.
    /// </summary>
    private readonly ICacheItemType _cacheItemType;

    /// <summary>
    /// Represents the instance of <see cref="IDatabase"/>.
    /// </summary>
    private readonly IDatabase _db;

    #endregion


    #region Constructors

    public CheckActivityRequiresConsolidationHandler(
      ICacheItemType cacheItemType,
       IDatabase db)
    {
      this._cacheItemType = cacheItemType;
      this._db = db;
    }

    #endregion Constructors

    #region public methods

    public bool Invoke(CheckActivityRequiresConsolidation action)
    {
      var actTypeItemType = this._cacheItemType.GetItemType(CriteriaType.Name, "Activity");
      var dbInn = this._db.InnDatabase;
      var innActTableName = dbInn.GetTableName(actTypeItemType);

      // The null-replacement function wraps the column, so a null value becomes the @voting_weight
      // parameter bound below.
      var actSql = " SELECT [id], " +
                "      " + dbInn.sqlNull() + "([consolidate_ondelegate], @voting_weight) AS [consolidate_ondelegate]" +
                "  FROM " + innActTableName +
                "  WHERE [id] = @id";
      var parms = new InnovatorDBCommandParameterCollection();
      parms.Add("@id", InnovatorDataType.String, action.ActivityId);
      // This "0" is the fallback for a null consolidate_ondelegate, so such activities read as not
      // requiring consolidation.
      parms.Add("@voting_weight", InnovatorDataType.Text, "0");
      var actRS = dbInn.ExecuteSelectCommand(actSql, parms);
      // Column 1 is consolidate_ondelegate, and column 0 is the id. A missing activity row yields
      // false without reading it. Otherwise the value goes through Visual Basic conversion, so "0"
      // becomes false and "1" becomes true.
      return !actRS.Eof && Conversions.ToBoolean(actRS[1, false]);
    }

    #endregion public methods
  }
}
