/*
 * Reports healthy when a probe file can be created in one fixed directory, handing the probe
 * itself to the injected IFileSystemAccessChecker.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aras.HealthChecks;

internal class CanCreateFilesHealthCheck : IHealthCheck
{
    private readonly string _directory;
    private readonly IFileSystemAccessChecker _fileSystemAccessChecker;

    public CanCreateFilesHealthCheck(string directory,
        IFileSystemAccessChecker fileSystemAccessChecker)
    {
        _directory = directory;
        _fileSystemAccessChecker = fileSystemAccessChecker;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        // A denied write yields plain Unhealthy with no description, whatever FailureStatus the
        // registration sets.
        var isSuccess = _fileSystemAccessChecker.HasAccessToWriteToFolder(_directory);

        return Task.FromResult(isSuccess ? HealthCheckResult.Healthy() : HealthCheckResult.Unhealthy());
    }
}
