/*
 * Runs the external-provider login round trip. Challenge, reached either by a form POST or by
 * AccountController's redirect, checks the return URL and stores the database, provider, return
 * URL and preference flag in the authentication properties. It then challenges the provider's
 * scheme. The provider comes back to Callback, which reads the external cookie, maps the external
 * identity to an Innovator user and signs in locally with username, database and session claims.
 * Callback then removes the external cookie and redirects. Failures after the external result is
 * read go to the error dispatcher as "login" errors.
 */
using Aras.OAuth.Configuration;
using Aras.OAuth.Server.ActionResults;
using Aras.OAuth.Server.Infrastructure;
using IdentityServer4.Events;
using IdentityServer4.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Aras.OAuth.Server
{
    [AllowAnonymous]
    public class ExternalController : Controller
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IEventService _eventService;
        private readonly ExternalUserMapper _externalUserMapper;
        private readonly IUserPreferencesStore _userPreferencesStore;
        private readonly IStringLocalizer _stringLocalizer;
        private readonly IErrorDispatcher _errorDispatcher;
        private readonly ServerConfiguration _serverConfiguration;
        private readonly ILogger<ExternalController> _logger;

        public ExternalController(
            IIdentityServerInteractionService interaction,
            IEventService eventService,
            IStringLocalizer<ExternalController> stringLocalizer,
            IServiceProvider serviceProvider,
            ILogger<ExternalController> logger)
        {
            _interaction = interaction;
            _eventService = eventService;
            _stringLocalizer = stringLocalizer;
            _logger = logger;

            // GetRequiredService throws at construction when the mapper is not registered. The
            // other lookups yield null instead.
            _externalUserMapper = serviceProvider.GetRequiredService<ExternalUserMapper>();
            _userPreferencesStore = serviceProvider.GetService<IUserPreferencesStore>();
            _errorDispatcher = serviceProvider.GetService<IErrorDispatcher>();
            _serverConfiguration = serviceProvider.GetService<ServerConfiguration>();
        }

        /// <summary>
        /// Bind limits binding to the four listed fields, so any user name or password in the form
        /// is ignored.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Challenge([Bind(nameof(LoginInputModel.AuthenticationType), nameof(LoginInputModel.Database), nameof(LoginInputModel.ReturnUrl), nameof(LoginInputModel.ShouldSavePreferences))] LoginInputModel model)
        {
            return Challenge(model.AuthenticationType, model.Database, model.ReturnUrl, model.ShouldSavePreferences);
        }

        [HttpGet]
        public IActionResult Challenge(string authenticationType, string database, string returnUrl, bool shouldSavePreferences)
        {
            // The return URL is checked before the provider sees it, because Callback later
            // redirects to the stored value without checking it again. This exception is not
            // caught here.
            if (!_interaction.IsValidReturnUrl(returnUrl))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Parameter '{0}' is invalid.", nameof(returnUrl)));
            }

            // These Items travel through the provider and are read back in Callback under the same
            // keys. The flag is stored as the invariant string "True" or "False", for example, and
            // Callback parses it with bool.TryParse.
            var authenticationProperties = new AuthenticationProperties
            {
                RedirectUri = Url.Action("callback"),
                Items =
                {
                    { "database", database },
                    { "authenticationType", authenticationType },
                    { "returnUrl", returnUrl },
                    { "shouldSavePreferences", shouldSavePreferences.ToString(CultureInfo.InvariantCulture) }
                }
            };

            // authenticationType is used directly as the scheme name, so it must match a
            // registered authentication scheme.
            return Challenge(authenticationProperties, authenticationType);
        }

        [HttpGet]
        public async Task<IActionResult> Callback()
        {
            // Reads the external result from the configured external cookie scheme. This check and
            // the key lookups below sit outside the try, so their exceptions bypass the
            // dispatcher.
            var authenticationResult = await HttpContext.AuthenticateAsync(_serverConfiguration.AuthenticationCookie.ExternalCookieName);
            if (authenticationResult == null || !authenticationResult.Succeeded)
            {
                var errorMessage = authenticationResult?.Failure?.Message ?? "Unknown error.";
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "External authentication failed: {0}", errorMessage));
            }

            // The Items indexer throws when a key is absent, so all four keys must have been set
            // by Challenge.
            var authenticationType = authenticationResult.Properties.Items["authenticationType"];
            var database = authenticationResult.Properties.Items["database"];
            var returnUrl = authenticationResult.Properties.Items["returnUrl"];
            var shouldSavePreferences = authenticationResult.Properties.Items["shouldSavePreferences"];
            // The new identity's AuthenticationType is the scheme name, which the error message
            // below reports.
            var externalUser = new ClaimsPrincipal(new ClaimsIdentity(authenticationResult.Principal.Claims, authenticationType));

            try
            {
                var mappingContext = new ExternalUserMappingContext
                {
                    Database = database,
                    ExternalUser = externalUser,
                    ReturnUrl = returnUrl
                };

                var mappingResult = await _externalUserMapper.MapExternalUserAsync(mappingContext);
                // A null mapping means no Innovator user matches. The localized template is filled
                // with the scheme name and the database.
                if (mappingResult == null)
                {
                    var errorMessage = string.Format(
                        CultureInfo.InvariantCulture,
                        _stringLocalizer["error.login_failed_for_external_user"],
                        externalUser.Identity.AuthenticationType,
                        database);

                    throw new InvalidOperationException(errorMessage);
                }

                var innovatorUserName = mappingResult.UserName;
                var innovatorUserDatabase = mappingResult.Database;

                await _eventService.RaiseAsync(
                    new UserLoginSuccessEvent(
                        innovatorUserName,
                        innovatorUserName,
                        innovatorUserName,
                        true));

                var additionalClaims = new List<Claim>()
                {
                    new Claim("username", innovatorUserName),
                    new Claim("database", innovatorUserDatabase),
                };

                // IdentityProvider becomes the idp claim. Logout in AccountController reads that
                // claim to decide whether an external sign-out is needed.
                var localUser = new IdentityServerUser(innovatorUserName)
                {
                    DisplayName = innovatorUserName,
                    AdditionalClaims = additionalClaims,
                    IdentityProvider = authenticationType
                };

                var localSignInProperties = new AuthenticationProperties();
                // This must run before SignInAsync. It adds the sid claim to the same list that
                // localUser.AdditionalClaims refers to, and it stores the id token in the sign-in
                // properties.
                SaveAdditionalAuthenticationInfo(authenticationResult, additionalClaims, localSignInProperties);

                await HttpContext.SignInAsync(localUser, localSignInProperties);
                // The external cookie is only needed for this hand-off and is removed once the
                // local session exists.
                await HttpContext.SignOutAsync(_serverConfiguration.AuthenticationCookie.ExternalCookieName);

                // A stored "True" parses and saves the preferences. "False" or an unparseable
                // value saves nothing.
                if (bool.TryParse(shouldSavePreferences, out var shouldSavePreferencesBool))
                {
                    if (shouldSavePreferencesBool)
                    {
                        _userPreferencesStore.SetValue("AuthenticationType", authenticationType);
                        _userPreferencesStore.SetValue("Database", innovatorUserDatabase);
                    }
                }

                // returnUrl is the value that Challenge validated before storing it.
                return Redirect(returnUrl);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "Execution of '{ActionName}' action failed", nameof(Callback));
                var errorResult = await _errorDispatcher.DispatchError(this, "login", exception.Message, returnUrl);
                return errorResult;
            }
        }

        /// <summary>
        /// Copies the first external sid claim, if there is one, into the local claims, and stores
        /// the external id_token in the local sign-in properties. Each step is skipped when its
        /// value is missing.
        /// </summary>
        private static void SaveAdditionalAuthenticationInfo(
            AuthenticateResult externalResult,
            List<Claim> additionalClaims,
            AuthenticationProperties properties)
        {
            var sessionIdClaim = externalResult.Principal.Claims.FirstOrDefault(claim => claim.Type == "sid");
            if (sessionIdClaim != null)
            {
                additionalClaims.Add(new Claim("sid", sessionIdClaim.Value));
            }

            var identityToken = externalResult.Properties.GetTokenValue("id_token");
            if (identityToken != null)
            {
                properties.StoreTokens(new[] { new AuthenticationToken { Name = "id_token", Value = identityToken } });
            }
        }
    }
}
