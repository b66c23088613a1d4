/*
 * Builds a single SQL statement by joining sixteen per-category "max modified" queries with UNION
 * ALL, and gathers all their parameters into one collection so the combined query can run as one
 * command. The handler reads the database from its injected IDatabase and asks each static helper
 * for its query text and parameters. It returns the text and parameters together.
 */
using System.Collections.Generic;
using System.Text;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Client.SoapActions;

internal sealed class GenerateSqlAndParamsHandler
	: IActionHandler<GenerateSqlAndParams, (string sql, InnovatorDBCommandParameterCollection parameters)>
{
	//--- Fields ---

	private readonly IDatabase _database;

	//--- Init ---

	public GenerateSqlAndParamsHandler(IDatabase database)
	{
		_database = database;
	}

	//--- Methods ---

    public (string sql, InnovatorDBCommandParameterCollection parameters) Invoke(GenerateSqlAndParams action)
    {
        var innovatorDatabase = _database.InnDatabase;
        var sqlBuilder = new StringBuilder();
        var paramsCollection = new InnovatorDBCommandParameterCollection();

        // Each entry pairs a query with its own parameters, and the list order sets the order of
        // the row sets in the union. Because they are joined with UNION ALL, every query must
        // return the same number of columns.
        List<(string unionQuery, InnovatorDBCommandParameterCollection parametersCollection)> executors =
            [
                (FormDates.GetMaxModified(innovatorDatabase), FormDates.GetParams()),
                (ListDates.GetMaxModified(innovatorDatabase), ListDates.GetParams()),
                (ClientMethodsDates.GetMaxModified(innovatorDatabase), ClientMethodsDates.GetParams()),
                (ConfigurableUiDates.GetMaxModified(innovatorDatabase), ConfigurableUiDates.GetParams()),
                (ConfigurableUiControlsDates.GetMaxModified(innovatorDatabase), ConfigurableUiControlsDates.GetParams()),
                (ConfigurableUiCommandDates.GetMaxModified(innovatorDatabase), ConfigurableUiCommandDates.GetParams()),
                (ContentTypeByDocumentItemTypeDates.GetMaxModified(innovatorDatabase), ContentTypeByDocumentItemTypeDates.GetParams()),
                (ClientMethodDates.GetMaxModified(innovatorDatabase), ClientMethodDates.GetParams()),
                (CommandBarSectionDates.GetMaxModified(innovatorDatabase), CommandBarSectionDates.GetParams()),
                (IdentityDates.GetMaxModified(innovatorDatabase), IdentityDates.GetParams()),
                (LastModifiedSearchModeDate.GetMaxModified(innovatorDatabase), LastModifiedSearchModeDate.GetParams()),
                (PresentationConfigurationDates.GetMaxModified(innovatorDatabase), PresentationConfigurationDates.GetParams()),
                (RelationshipTypeDates.GetMaxModified(innovatorDatabase), RelationshipTypeDates.GetParams()),
                (ItemTypeDates.GetMaxModified(innovatorDatabase), ItemTypeDates.GetParams()),
                (LifeCycleStateDates.GetMaxModified(innovatorDatabase), LifeCycleStateDates.GetParams()),
                (XClassificationTreeDates.GetMaxModified(innovatorDatabase), XClassificationTreeDates.GetParams()),
            ];

        for (var i = 0; i < executors.Count; i++)
        {
	        var (unionQuery, paramsCollections) = executors[i];

	        // The padding spaces keep each query from running into the UNION ALL keyword.
	        sqlBuilder.Append($" {unionQuery} ");
			
	        // The separator goes only between queries, so three entries give " q1  UNION ALL  q2
	        // UNION ALL  q3 ".
	        if (i != executors.Count - 1)
		        sqlBuilder.Append(" UNION ALL ");
			
	        // A null collection adds no parameters. Otherwise its parameters are copied in order
	        // into the shared collection.
	        if (paramsCollections is not null)
	        {
		        for (var j = 0; j < paramsCollections.Count; j++) 
			        paramsCollection.Add(paramsCollections[j]);
	        }
        }
        return (sqlBuilder.ToString(), paramsCollection);
    }
}
