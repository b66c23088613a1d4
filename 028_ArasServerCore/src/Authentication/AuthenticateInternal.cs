using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Authenticate;

namespace Aras.Server.Core.Authentication
{
    /// <summary>Logs a user on through the login steps (AuthenticateAction).</summary>
    internal sealed class AuthenticateInternal : IAuthenticateInternal
    {
        private readonly IActionProcessor _actionProcessor;

        public AuthenticateInternal(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Authenticate(BaseAuthenticateInfo authenticateInfo, PerformAuthenticationOptions options)
        {
            _actionProcessor.Process(new AuthenticateAction(authenticateInfo, options));
        }
    }

    /// <summary>
    /// The login steps in their order: the credentials, the user's identities, the concurrent
    /// licence where the user needs one (unless the options skip consuming it), the last login
    /// date, then the new session, with an active user unless no licence is consumed.
    /// </summary>
    internal sealed class AuthenticateActionHandler : IActionHandler<AuthenticateAction>
    {
        private readonly IActionProcessor _actionProcessor;

        public AuthenticateActionHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(AuthenticateAction action)
        {
            var (authenticateInfo, options) = action;
            _actionProcessor.Process(new ValidateUserCredentials(authenticateInfo));
            _actionProcessor.Process(new CheckIdentitiesList(authenticateInfo));
            if (_actionProcessor.Process(new CheckConcurrentLicenseNeeded()) && !options.SkipConsumeLicense)
            {
                _actionProcessor.Process(new CheckConcurrentLicenseCount());
            }

            _actionProcessor.Process(new UpdateUserLastLoginDate(options));
            _actionProcessor.Process(new InitializeNewSession(authenticateInfo, !options.SkipConsumeLicense));
        }
    }
}
