/*
 * Counts how many files referenced by a set of waiting transactions are locked by someone other
 * than the current logon user. It does this with one direct SQL query on the File table. A null or
 * empty input returns 0 without touching the database.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Replication.ActionHandlers;

using Microsoft.VisualBasic.CompilerServices;

internal sealed class HowManyLockedByOthersHandler : IActionHandler<HowManyLockedByOthers, int>
{
    private readonly Innovator _innovator;
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;
    private readonly ILogonUserInfo _logonUserInfo;

    public HowManyLockedByOthersHandler(
        IServerConnection serverConnection,
        IDatabase database,
        IErrorLookup errorLookup,
        ILogonUserInfo logonUserInfo)
    {
        _innovator = new Innovator(serverConnection);
        _database = database;
        _errorLookup = errorLookup;
        _logonUserInfo = logonUserInfo;
    }

    public int Invoke(HowManyLockedByOthers action)
    {
        Item waitingTxns = action.WaitingTxns;
        if (waitingTxns is null || waitingTxns.isEmpty())
        {
            return 0;
        }

        InnovatorDatabase innDb = _database.InnDatabase;
        int txnCount = waitingTxns.getItemCount();
        string[] fileIds = new string[txnCount];
        for (int i = 0; i < txnCount; i++)
        {
            fileIds[i] = waitingTxns.getItemByIndex(i).getProperty("file_id");
        }
        // The criteria turns the collected file ids into the id clause of the WHERE and supplies
        // its parameters. @user_id is added to the same collection, so the whole query stays
        // parameterized.
        ItemCriteria fileIdsCriteria = new(_errorLookup, "id", fileIds);
        InnovatorDBCommandParameterCollection parameters = new(fileIdsCriteria)
        {
            { "@user_id", InnovatorDataType.String, _logonUserInfo.ArasUserId }
        };

        string query = $" SELECT COUNT(*) " +
                       $" FROM {innDb.GetTableName("File")}" +
                       $" WHERE locked_by_id IS NOT NULL AND locked_by_id <> @user_id AND {fileIdsCriteria.SqlClause}";

        // The COUNT(*) value comes back as the first element and is converted to an int.
        return Conversions.ToInteger(innDb.ExecuteSelectCommand(query, parameters)[0]);
    }
}
