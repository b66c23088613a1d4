/*
 * Produces a SQL query for xClass classifications by item id from the given query context.
 */
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XClassifications
{
    internal interface IFetchXClassClassificationsSqlGenerator
    {
        SqlQuery GetSqlQuery(XClassClassificationsByItemIdQueryContext args);
    }
}
