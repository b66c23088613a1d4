/*
 * Exposes one HTTP request to the server core: the request, session, application state, content
 * root, client address and token validation details. Each is read from the request's HttpContext
 * or the host when asked.
 */
using System.Net;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Server.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace Aras.Server
{
    /// <summary>
    /// The current HTTP request as the server core sees it.
    /// </summary>
    internal class InnovatorContext : IInnovatorContext
    {
        private readonly HttpContext _context;
        private readonly IHostEnvironment _hostEnvironment;

        public InnovatorContext(HttpContext context, IHostEnvironment hostEnvironment, IInnovatorSession session, IInnovatorApplicationState applicationState)
        {
            _context = context;
            _hostEnvironment = hostEnvironment;
            Session = session;
            Application = applicationState;
        }

        public HttpRequest Request => _context.Request;

        public IInnovatorSession Session { get; }

        public IInnovatorApplicationState Application { get; }

        public string PhysicalApplicationPath => _hostEnvironment.ContentRootPath;

        public string ClientIPAddress => _context.Connection.RemoteIpAddress?.ToString();

        /// <summary>
        /// Read from the HttpContext on every access, not stored.
        /// </summary>
        TokenValidationInfo IInnovatorContext.TokenValidationInfo => TokenValidationInfoHelper.Get(_context);

        public string GetDecodedHeader(string name)
        {
            // A missing header converts to null and is returned as null, while several values
            // arrive joined by commas. Decoding turns %xx sequences and + into characters, so
            // "a%20b" gives "a b".
            string value = Request.Headers[name];
            return value == null ? null : WebUtility.UrlDecode(value);
        }
    }
}
