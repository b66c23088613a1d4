using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    internal static class LoggerExtensions
    {
        /// <summary>Logs an exception that nothing above will handle.</summary>
        internal static void UnhandledException(this ILogger logger, Exception exception, string message)
        {
            logger.LogError(exception, "{Message}", message);
        }

        /// <summary>
        /// Runs the action in the background; with logExceptions an exception it throws is logged
        /// instead of faulting the task.
        /// </summary>
        internal static Task StartNew(this TaskFactory factory, Action action, bool logExceptions, ILogger logger)
        {
            return factory.StartNew(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e) when (logExceptions)
                {
                    logger.UnhandledException(e, "Background task failed");
                }
            });
        }
    }
}
