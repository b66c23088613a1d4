/*
 * Innovator context for authentication requests, keeping session data in its own per-instance
 * state instead of the HTTP session, with no token validation info.
 */
using Aras.OAuth.Model;
using Aras.Server.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace Aras.Server
{
    internal class AuthenticateInnovatorContext : InnovatorContext, IInnovatorContext
    {
        public AuthenticateInnovatorContext(HttpContext context, IHostEnvironment hostEnvironment, IInnovatorApplicationState applicationState) : base(context, hostEnvironment, new PerInstanceSessionState(), applicationState)
        {
        }

        TokenValidationInfo IInnovatorContext.TokenValidationInfo => null;
        /// <summary>
        /// Raw header value; null when the header is absent.
        /// </summary>
        string IInnovatorContext.ClientIPAddress => Request.Headers["X_FORWARDED_FOR"];
    }
}
