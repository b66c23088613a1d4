/*
 * Health check that treats the existence of the JavaScript bundle output folder as readiness. It
 * reports Healthy when the compiler finds the folder, and otherwise reports the registration's
 * configured failure status with a fixed message.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Aras.Client.JavaScript;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aras.Client.HealthChecks
{
    internal class JavascriptBundleHealthCheck : IHealthCheck
    {
        private readonly IJavaScriptCompiler _javaScriptCompiler;

        public JavascriptBundleHealthCheck(IJavaScriptCompiler javaScriptCompiler)
        {
            _javaScriptCompiler = javaScriptCompiler;
        }

        public Task<HealthCheckResult> CheckHealthAsync(
            HealthCheckContext context,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The folder test is synchronous, so the result is wrapped with Task.FromResult.
            HealthCheckResult result = _javaScriptCompiler.OutputFolderExists() ?
                HealthCheckResult.Healthy() :
                new HealthCheckResult(
                    context.Registration.FailureStatus,
                    $@"JavaScript bundles folder does not exist.");

            return Task.FromResult(result);
        }
    }
}
