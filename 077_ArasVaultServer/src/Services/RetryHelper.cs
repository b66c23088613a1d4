using Polly;
using Polly.Retry;

namespace Aras.Vault.Server.Services
{
    /// <summary>
    /// Retries a file action when it throws one of the exception types of the RetryHelper section
    /// (each a Type name and hexadecimal ErrorCodes); without that section, any IOException.
    /// RetryHelper:RetryCount and RetryHelper:RetryDelay (milliseconds) set the attempts.
    /// </summary>
    internal class RetryHelper : IRetryHelper
    {
        private readonly RetryPolicy _policy;
        private readonly AsyncRetryPolicy _asyncPolicy;

        public RetryHelper(IConfiguration configuration)
        {
            var section = configuration.GetSection("RetryHelper");
            var factory = new ExceptionTypeFactory();
            var exceptionTypes = section.GetSection("Exceptions").GetChildren()
                .Select(child => factory.Get(child["Type"], child.GetSection("ErrorCodes").Get<List<string>>()))
                .Where(exceptionType => exceptionType != null)
                .ToList();
            if (exceptionTypes.Count == 0)
            {
                exceptionTypes.Add(factory.Get(typeof(IOException).AssemblyQualifiedName, null));
            }

            var retryCount = section.GetValue("RetryCount", 3);
            var delay = TimeSpan.FromMilliseconds(section.GetValue("RetryDelay", 100));
            var builder = Policy.Handle<Exception>(ex => exceptionTypes.Any(exceptionType => exceptionType.IsNeedRetry(ex)));
            _policy = builder.WaitAndRetry(retryCount, _ => delay);
            _asyncPolicy = builder.WaitAndRetryAsync(retryCount, _ => delay);
        }

        public T Execute<T>(Func<T> action) => _policy.Execute(action);

        public Task ExecuteAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken) =>
            _asyncPolicy.ExecuteAsync(action, cancellationToken);
    }
}
