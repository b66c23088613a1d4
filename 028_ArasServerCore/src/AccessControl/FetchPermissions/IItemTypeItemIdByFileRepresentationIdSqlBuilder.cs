/*
 * Builds a paged SQL query over a list of ids, with the page bounded by its begin and end numbers.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal interface IItemTypeItemIdByFileRepresentationIdSqlBuilder
    {
        SqlQuery GetSqlQuery(IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber);
    }
}
