using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Authenticate;
using Microsoft.AspNetCore.Authentication;

namespace Aras.Server.Core.Authentication
{
    /// <summary>
    /// Signs the caller of a request in: the ways of reading the credentials are asked in their
    /// order and the first that gives them is used. A session already logged on as that user keeps
    /// its login and only records the activity; a session of another user is logged off first.
    /// </summary>
    internal sealed class AuthenticateHandler : IActionHandler<Authenticate>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IAuthenticateInternal _authenticateInternal;
        private readonly IInnovatorContext _context;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly ILogoffModule _logoffModule;

        public AuthenticateHandler(IActionProcessor actionProcessor, IAuthenticateInternal authenticateInternal, IInnovatorContext context, ILogonUserInfo logonUserInfo, ILogoffModule logoffModule)
        {
            _logoffModule = logoffModule;
            _actionProcessor = actionProcessor;
            _authenticateInternal = authenticateInternal;
            _context = context;
            _logonUserInfo = logonUserInfo;
        }

        public void Invoke(Authenticate action)
        {
            var authenticateInfo = action.GetAuthenticateInfoActions
                .Select(getAuthenticateInfo => _actionProcessor.Process(getAuthenticateInfo(action)))
                .FirstOrDefault(info => info != null)
                ?? throw new InnovatorServerException("Authentication failed: the request carries no credentials.");

            var session = _context.Session;
            if (session.ArasSessionId != null)
            {
                if (string.Equals(_logonUserInfo.ArasUser, authenticateInfo.UserName, StringComparison.OrdinalIgnoreCase))
                {
                    _actionProcessor.Process(new SetLastActivityTime(session.ArasSessionId));
                    return;
                }

                _logoffModule.Logoff();
            }

            _authenticateInternal.Authenticate(authenticateInfo, new PerformAuthenticationOptions
            {
                IsValidateUserAction = string.Equals(_context.GetDecodedHeader("SOAPACTION"), "ValidateUser", StringComparison.OrdinalIgnoreCase),
            });
        }
    }

    /// <summary>
    /// The user of a validated access token; the token itself is the proof, so no password goes
    /// with it.
    /// </summary>
    internal sealed class TokenAuthenticateInfo : BaseAuthenticateInfo
    {
        public TokenAuthenticateInfo(string userName, string authenticationType)
            : base(userName, null)
        {
            AuthenticationType = authenticationType;
        }

        public string AuthenticationType { get; }
    }

    /// <summary>The user of the request's bearer token, as the token validation found it.</summary>
    internal sealed class GetBearerTokenAuthenticateInfoHandler : IActionHandler<GetBearerTokenAuthenticateInfo, BaseAuthenticateInfo>
    {
        private readonly IInnovatorContext _context;

        public GetBearerTokenAuthenticateInfoHandler(IInnovatorContext context)
        {
            _context = context;
        }

        public BaseAuthenticateInfo Invoke(GetBearerTokenAuthenticateInfo action)
        {
            var token = _context.TokenValidationInfo;
            return action.AuthenticateInfo ?? (token == null ? null : new TokenAuthenticateInfo(token.User, token.AuthenticationType));
        }
    }

    /// <summary>
    /// The user of the request's AUTHUSERTOKEN: an access token the download token broker promoted
    /// a file token to, checked by the server's bearer scheme as a bearer token is.
    /// </summary>
    internal sealed class GetUserTokenAuthenticateInfoHandler : IActionHandler<GetUserTokenAuthenticateInfo, BaseAuthenticateInfo>
    {
        public BaseAuthenticateInfo Invoke(GetUserTokenAuthenticateInfo action)
        {
            string userToken = action.HttpContext.Request.Headers["AUTHUSERTOKEN"];
            if (action.AuthenticateInfo != null || string.IsNullOrEmpty(userToken))
            {
                return action.AuthenticateInfo;
            }

            // The bearer scheme reads the token the request's token middleware keeps under this key.
            action.HttpContext.Items["aras:oauth:Token"] = userToken;
            var result = action.HttpContext.AuthenticateAsync("Bearer").GetAwaiter().GetResult();
            if (!result.Succeeded)
            {
                throw new InnovatorServerException("Authentication failed: the user token is not valid.");
            }

            var idp = result.Principal.FindFirst("idp")?.Value;
            return new TokenAuthenticateInfo(result.Principal.FindFirst("username")?.Value, string.IsNullOrEmpty(idp) ? "local" : idp);
        }
    }
}
