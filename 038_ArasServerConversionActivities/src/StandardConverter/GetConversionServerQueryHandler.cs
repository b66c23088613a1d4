/*
 * Builds the SQL text that finds the conversion servers able to run a given task, ordered by their
 * priority sort order. The query joins the task, its rule and the server converter types, and it
 * selects each server's name, id and URL together with a user login name.
 */
using System.Text;
using Aras.Mediator;
using Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;

namespace Aras.Server.Conversion.Activities.StandardConverter
{
    internal sealed class GetConversionServerQueryHandler : IActionHandler<GetConversionServerQueryAction, string>
    {
        public string Invoke(GetConversionServerQueryAction action)
        {
            // For file conversions, an extra join on LOCATED keeps only the highest FILE_VERSION
            // of the task's file, and priority rows must then match that row's RELATED_ID.
            bool isFileConversion = action.IsFileConversion;
            bool asCreator = action.AsCreator;
            var queryBuilder = new StringBuilder(
                @$"SELECT cserver.NAME NAME, cserver.id ID, cserver.URL URL, usr.LOGIN_NAME USERNAME FROM CONVERSIONSERVER cserver
				INNER JOIN CONVERSIONTASK ctask ON ctask.id = @taskID
				INNER JOIN CONVERSIONRULE crule ON crule.id = ctask.RULE_ID
				INNER JOIN CONVERSIONSERVERCONVERTERTYPE cserverctype ON cserverctype.RELATED_ID = crule.CONVERTER_TYPE AND cserver.ID = cserverctype.SOURCE_ID
				{(isFileConversion ? "INNER JOIN LOCATED filelocated ON filelocated.SOURCE_ID = ctask.FILE_ID AND filelocated.FILE_VERSION = (SELECT MAX(FILE_VERSION) FROM LOCATED WHERE SOURCE_ID = ctask.FILE_ID)" : string.Empty)}
				INNER JOIN CONVERSIONSERVERPRIORITY cpriority ON {(isFileConversion ? "cpriority.SOURCE_ID = filelocated.RELATED_ID AND " : string.Empty)}cserver.ID = cpriority.RELATED_ID
				INNER JOIN [tokenprotected].[USER](@secureToken) usr ON usr.ID = ");
            // asCreator picks the user returned as USERNAME: either the task's creator or the
            // server's impersonation user.
            queryBuilder.Append(asCreator
                    ? "ctask.CREATED_BY_ID\r\n\t\t\t\t\tORDER BY cpriority.SORT_ORDER"
                    : "cserver.IMPERSONATION_USER_ID\r\n\t\t\t\t\tORDER BY cpriority.SORT_ORDER");
            return queryBuilder.ToString();
        }
    }
}
