/*
 * Sets the BEHAVIOR column of the given relationship rows to the behavior of a lifecycle state,
 * using one parameterized UPDATE on the relationship type's table.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;


namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.Versioning
{
    internal sealed class UpdateBehaviorPropertyHandler : IActionHandler<UpdateBehaviorProperty>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IDatabase _db;

        public UpdateBehaviorPropertyHandler(IErrorLookup errorLookup, IDatabase db)
        {
            this._errorLookup = errorLookup;
            this._db = db;
        }

        public void Invoke(UpdateBehaviorProperty action)
        {
            RelationshipTypeInfo relTypeInfo = action.RelTypeInfo;
            LifeCycleStateInfo lifeCycleState = action.LifeCycleState;
            var relshipIds = action.RelshipIds;
            var parms = new InnovatorDBCommandParameterCollection();
            // Criteria over the [ID] column for the relationship ids; its SqlClause becomes the
            // WHERE clause.
            var criteria = new ItemCriteria(_errorLookup, "[ID]", relshipIds);
            string tableName = _db.InnDatabase.GetTableName(relTypeInfo);
            // The table name is resolved from the relationship type and inserted into the text;
            // FORCESEEK tells SQL Server to use an index seek on that table.
            string sql = 
                @$"UPDATE {tableName}
SET    [BEHAVIOR] = @behavior 
FROM {tableName} WITH (FORCESEEK)
WHERE  {criteria.SqlClause}";
            // The criteria is added to the parameter collection together with the @behavior value,
            // which is passed as a string parameter rather than placed in the text.
            parms.Add(criteria);
            parms.Add("@behavior", InnovatorDataType.String, lifeCycleState.ItemBehavior);
            _db.InnDatabase.ExecuteSQL(sql, parms);
        }
    }
}
