/*
 * Checks each configured database connection in turn by running SELECT 1 twice: once directly and
 * once inside ExecuteAsPrivilegedUser. The first database that throws InnovatorDatabaseException
 * stops the loop, and the check returns the registration's failure status together with that
 * exception. Healthy is returned only when every database passes, which includes the case of an
 * empty config list.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Aras.Server.Core;

namespace Aras.Server.HealthCheck;

internal class DatabaseConnectivityHealthCheck : IHealthCheck
{
    private readonly IInnovatorServerConfig _innovatorServerConfig;
    private readonly IDatabase _database;

    public DatabaseConnectivityHealthCheck(IInnovatorServerConfig innovatorServerConfig, IDatabase database)
    {
        _innovatorServerConfig = innovatorServerConfig;
        _database = database;
    }
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        var dbConnectionConfigs = _innovatorServerConfig.GetDbConnectionConfigs();
            
        foreach (var config in dbConnectionConfigs)
        {
            // Cancellation is checked only between databases, so a query already running is not
            // interrupted. A cancelled check throws OperationCanceledException instead of
            // returning a result.
            cancellationToken.ThrowIfCancellationRequested();

            var databaseId = config.Id;
            // Only InnovatorDatabaseException becomes a failed result; exceptions of any other
            // type escape the health check.
            try
            {
                _database.InitGlobalDBVariables(databaseId);
                var innDatabase = _database.InnDatabase;
                innDatabase.ExecuteSelectCommand("SELECT 1");
                innDatabase.ExecuteAsPrivilegedUser(() =>
                {
                    innDatabase.ExecuteSelectCommand("SELECT 1");
                });
            }
            catch (InnovatorDatabaseException ex)
            {
                var checkResult = new HealthCheckResult(
                    context.Registration.FailureStatus,
                    $"Database '{databaseId}' check failed",
                    ex);

                return Task.FromResult(checkResult);
            }
        }

        return Task.FromResult(HealthCheckResult.Healthy());
    }
}
