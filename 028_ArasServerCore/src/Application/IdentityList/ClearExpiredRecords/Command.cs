/*
 * Runs the expired-record delete by handing DatabaseCommand to an ExclusiveDbCommandInvoker built
 * with the logger and the command's LockKey. The database is supplied at call time.
 */
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core.Application.IdentityList.ClearExpiredRecords
{
    internal class Command
    {
        private readonly DatabaseCommand _databaseCommand;
        private readonly IDatabase _database;
        private readonly ILogger _logger;

        public Command(DatabaseCommand databaseCommand, IDatabase database, ILogger<Command> logger)
        {
            _databaseCommand = databaseCommand;
            _database = database;
            _logger = logger;
        }

        internal void Execute()
        {
            new ExclusiveDbCommandInvoker(_logger, DatabaseCommand.LockKey).ExecuteAsync(_database, _databaseCommand);
        }
    }
}
