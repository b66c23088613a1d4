/*
 * Produces a SQL query for defined xProperties by item id from a query context.
 */
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XDefined
{
    internal interface IFetchXPropertyDefinedSqlGenerator
    {
        SqlQuery GetSqlQuery(XPropertyDefinedByItemIdQueryContext args);
    }
}
