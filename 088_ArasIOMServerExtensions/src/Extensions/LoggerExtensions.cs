using System;
using Microsoft.Extensions.Logging;

namespace Aras.IOM.ServerExtensions.Extensions
{
    /// <summary>
    /// Each message is defined once with LoggerMessage.Define, so its template is parsed a single
    /// time instead of on every call.
    /// </summary>
    internal static class LoggerExtensions
    {
        /// <summary>
        /// Event ids 1010 to 1013 identify these messages and must stay unique.
        /// </summary>
        private static readonly Action<ILogger, string, string, Exception> LoginAction = LoggerMessage.Define<string, string>(
            LogLevel.Information,
            new EventId(1010, nameof(Login)),
            "Login to innovator server with parameters DB='{DB}', User='{User}'.");

        public static void Login(this ILogger logger, string db, string user)
        {
            // A null logger makes each helper a no-op instead of throwing.
            if (logger is null)
            {
                return;
            }
            LoginAction(logger, db, user, null);
        }

        /// <summary>
        /// Placeholders bind by position: db, then user, then error detail.
        /// </summary>
        private static readonly Action<ILogger, string, string, string, Exception> LoginFailedAction = LoggerMessage.Define<string, string, string>(
           LogLevel.Warning,
           new EventId(1011, nameof(LoginFailed)),
           "Login FAILED with parameters DB='{DB}', User='{User}'. {ErrorDetail}");

        public static void LoginFailed(this ILogger logger, string db, string user, string errorDetail)
        {
            if (logger is null)
            {
                return;
            }
            LoginFailedAction(logger, db, user, errorDetail, null);
        }

        private static readonly Action<ILogger, string, Exception> CloseInnovatorServerConnectionAction = LoggerMessage.Define<string>(
            LogLevel.Information,
            new EventId(1012, nameof(CloseInnovatorServerConnection)),
            "Close innovator server connection with key='{Key}'.");

        public static void CloseInnovatorServerConnection(this ILogger logger, string key)
        {
            if (logger is null)
            {
                return;
            }
            CloseInnovatorServerConnectionAction(logger, key, null);
        }

        private static readonly Action<ILogger, string, Exception> CloseInnovatorServerConnectionFailedAction = LoggerMessage.Define<string>(
           LogLevel.Error,
           new EventId(1013, nameof(CloseInnovatorServerConnectionFailed)),
           "Attempt to close innovator server connection with key='{Key}' FAILED.");

        public static void CloseInnovatorServerConnectionFailed(this ILogger logger, string key, Exception ex)
        {
            if (logger is null)
            {
                return;
            }
            // The exception is attached to the log entry rather than formatted into the message.
            CloseInnovatorServerConnectionFailedAction(logger, key, ex);
        }
    }
}
