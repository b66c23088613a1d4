/*
 * Checks that every file in a fixed collection can be opened for reading. It stops at the first
 * unreadable file and reports it, with its path, under the registration's configured failure
 * status.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aras.HealthChecks;

internal class CanReadFilesHealthCheck : IHealthCheck
{
    private readonly IReadOnlyCollection<string> _files;
    private readonly IFileSystemAccessChecker _fileSystemAccessChecker;

    public CanReadFilesHealthCheck(IReadOnlyCollection<string> files,
        IFileSystemAccessChecker fileSystemAccessChecker)
    {
        _files = files;
        _fileSystemAccessChecker = fileSystemAccessChecker;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        // An empty collection skips the loop and reports Healthy; cancellation is checked before
        // each file is probed.
        foreach (string file in _files)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!_fileSystemAccessChecker.HasAccessToReadFile(file))
            {
                return Task.FromResult(new HealthCheckResult(context.Registration.FailureStatus, $"Can not read file: {file}"));
            }
        }

        return Task.FromResult(HealthCheckResult.Healthy());
    }
}
