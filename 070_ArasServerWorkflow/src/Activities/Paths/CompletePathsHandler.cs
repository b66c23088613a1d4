/*
 * Marks the given workflow process paths complete with one UPDATE that sets is_complete to true on
 * each path row whose id is in the list.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;

namespace Aras.Server.Workflow.Activities.Paths
{
	internal sealed class CompletePathsHandler(IErrorLookup errorLookup, IDatabase database) : IActionHandler<CompletePaths>
	{
		private readonly IErrorLookup _errorLookup = errorLookup;
		private readonly IDatabase _database = database;

		public void Invoke(CompletePaths action)
		{
			CompletePaths(action.PathIds);
		}

		/// <summary>
		/// Completes the set of paths identified by <paramref name="pathIds" />.
		/// </summary>
		/// <param name="pathIds">An array of path IDs.</param>
		private void CompletePaths(string[] pathIds)
		{
			// An empty array returns without touching the database, so no UPDATE is built with an
			// empty id list.
			if (pathIds.Length == 0)
			{
				return;
			}

			// The criteria supplies both the WHERE fragment over [ID] and its parameters, which
			// are added to the collection below alongside @is_complete.
			var pathCriteria = new ItemCriteria(_errorLookup, "[ID]", pathIds);
			var strSQL = " UPDATE " +
				_database.InnDatabase.GetTableName("WORKFLOW_PROCESS_PATH") +
				" SET [is_complete] = @is_complete " +
				" WHERE " + pathCriteria.SqlClause;
			var cParameters = new InnovatorDBCommandParameterCollection();
			cParameters.Add(pathCriteria);
			cParameters.Add("@is_complete", InnovatorDataType.Boolean, "1");
			_database.InnDatabase.ExecuteSQL(strSQL, cParameters);
		}
	}
}
