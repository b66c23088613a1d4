/*
 * Groups fixed names shared across the server: the session cookie name, the transaction-restart
 * markers and the CORS policy name with its option keys.
 */
namespace Aras.Server
{
  internal static class Constants
  {
    internal static class SessionCookie
    {
      internal const string Name = "Aras.Server.Session";
    }

    internal static class Transaction
    {
      internal const string RestartTransactionFromWebService = nameof(RestartTransactionFromWebService);
      internal const string RequestWasInternallyRestartedHeaderName = "Aras-Request-Processing-Was-Internally-Restarted";
    }

    internal static class Cors
    {
      internal const string PolicyName = "InnovatorServer";

      /// <summary>
      /// These keys use nameof, so each value equals its own identifier, such as
      /// "AccessControlMaxAge".
      /// </summary>
      internal const string AccessControlAllowOrigin = nameof(AccessControlAllowOrigin);
      internal const string AccessControlExposeHeaders = nameof(AccessControlExposeHeaders);
      internal const string AccessControlMaxAge = nameof(AccessControlMaxAge);
    }
  }
}
