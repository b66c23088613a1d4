namespace Aras.Vault.Server
{
    /// <summary>
    /// Retries file-system actions that fail for a moment (a file still held by another request).
    /// </summary>
    internal interface IRetryHelper
    {
        T Execute<T>(Func<T> action);

        Task ExecuteAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken);
    }
}
