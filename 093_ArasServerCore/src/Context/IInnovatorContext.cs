using Aras.OAuth.Model;
using Microsoft.AspNetCore.Http;

namespace Aras.Server.Core
{
    /// <summary>
    /// The current request as the server core sees it: the HTTP request, the session, the
    /// application-wide state and the caller's token.
    /// </summary>
    public interface IInnovatorContext
    {
        HttpRequest Request { get; }

        IInnovatorSession Session { get; }

        IInnovatorApplicationState Application { get; }

        string PhysicalApplicationPath { get; }

        string ClientIPAddress { get; }

        /// <summary>The validated token of the request, null when there is none.</summary>
        internal TokenValidationInfo TokenValidationInfo { get; }

        /// <summary>The header's value, URL-decoded; null when it is absent.</summary>
        string GetDecodedHeader(string name);
    }
}
