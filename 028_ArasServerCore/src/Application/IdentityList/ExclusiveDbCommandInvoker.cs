using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core.Application.IdentityList
{
    /// <summary>
    /// Runs a database command while it holds the database lock named by the key, so one server at
    /// a time does the work; when another holds it, the command is skipped.
    /// </summary>
    internal class ExclusiveDbCommandInvoker
    {
        private readonly ILogger _logger;
        private readonly string _lockKey;

        public ExclusiveDbCommandInvoker(ILogger logger, string lockKey)
        {
            _logger = logger;
            _lockKey = lockKey;
        }

        /// <summary>A failure is logged and ends the answered task; it is not thrown to the caller.</summary>
        public Task ExecuteAsync(IDatabase database, DbCommand command)
        {
            try
            {
                var innovatorDatabase = database.InnDatabase;
                command.Database = innovatorDatabase;
                var locker = innovatorDatabase.CreateDatabaseLocker();
                var lockResultCode = 0;
                var lockKey = locker.TryGetLock(_lockKey, 0, ref lockResultCode);
                if (lockKey == null)
                {
                    return Task.CompletedTask;
                }

                try
                {
                    while (command.CanExecute())
                    {
                        command.Execute();
                        if (!command.IsBatchExecutionSupported)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    locker.ReleaseLock(lockKey);
                }

                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "The database command {Command} failed", command.GetType().FullName);
                return Task.FromException(exception);
            }
        }
    }
}
