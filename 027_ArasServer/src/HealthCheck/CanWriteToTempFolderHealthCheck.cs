/*
 * Reports Healthy when the temp folder path from IServerEnvironment passes the write-access check.
 * Otherwise it reports the registration's failure status with a message naming the path. The check
 * runs synchronously and does not use the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Aras.HealthChecks;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.HealthCheck;

internal class CanWriteToTempFolderHealthCheck : IHealthCheck
{
    private readonly IFileSystemAccessChecker _fileSystemAccessChecker;
    private readonly IServerEnvironment _serverEnvironment;

    public CanWriteToTempFolderHealthCheck(IFileSystemAccessChecker fileSystemAccessChecker, IServerEnvironment serverEnvironment)
    {
        _fileSystemAccessChecker = fileSystemAccessChecker;
        _serverEnvironment = serverEnvironment;
    }
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        var tempFolderPath = _serverEnvironment.GetTempFolderPath();
        // The failure status comes from the health-check registration, so whoever registers the
        // check decides whether an unwritable folder is Degraded or Unhealthy.
        var checkResult = _fileSystemAccessChecker.HasAccessToWriteToFolder(tempFolderPath)
            ? HealthCheckResult.Healthy()
            : new HealthCheckResult(context.Registration.FailureStatus, $"Can not write to {tempFolderPath}");
        return Task.FromResult(checkResult);
    }
}
