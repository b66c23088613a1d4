/*
 * Runs the interactive sign-in and sign-out pages of an IdentityServer4 host. GET Login builds a
 * login model and then does one of three things: it renders the form, redirects straight to the
 * external challenge for a direct login, or passes any failure to the error dispatcher. POST Login
 * decrypts the submitted password with the signing certificate, validates the credentials and
 * issues a local session with username and database claims. Logout ends the local session and, for
 * an external provider that supports sign-out, starts a provider sign-out that returns to Logout.
 * Each view rendered here first gets the shared layout model through ViewData.
 */
using Aras.OAuth.Configuration;
using Aras.OAuth.Server.ActionResults;
using Aras.OAuth.Server.Infrastructure;
using Aras.OAuth.Server.Infrastructure.Extensions;
using Aras.OAuth.Server.ViewModel;
using IdentityServer4.Events;
using IdentityServer4.Extensions;
using IdentityServer4.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// Anonymous access is allowed because every action here is reached before the user has a
    /// session or while the session is being ended.
    /// </summary>
    [AllowAnonymous]
    [SecurityHeaders]
    public class AccountController : Controller
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IEventService _eventService;
        private readonly IInnovatorUserCredentialsValidator _userCredentialsValidator;
        private readonly ILoginViewModelBuilder _loginViewModelBuilder;
        private readonly IUserPreferencesStore _userPreferencesStore;
        private readonly IErrorDispatcher _errorDispatcher;
        private readonly IStringLocalizer _stringLocalizer;
        private readonly LayoutViewModel _layoutViewModel;
        private readonly ServerConfiguration _serverConfiguration;

        /// <summary>
        /// Only the interaction and event services are injected directly. The rest are looked up
        /// with GetService, which returns null when a service is unregistered. The AppConfiguration
        /// lookup is dereferenced at once, so it must be registered or construction fails.
        /// </summary>
        public AccountController(
            IIdentityServerInteractionService interaction,
            IEventService eventService,
            IServiceProvider serviceProvider)
        {
            var oauthServerAssembly = Assembly.GetExecutingAssembly();

            _interaction = interaction;
            _eventService = eventService;

            _errorDispatcher = serviceProvider.GetService<IErrorDispatcher>();
            _userCredentialsValidator = serviceProvider.GetService<IInnovatorUserCredentialsValidator>();
            _loginViewModelBuilder = serviceProvider.GetService<ILoginViewModelBuilder>();
            _userPreferencesStore = serviceProvider.GetService<IUserPreferencesStore>();

            var customizationConfiguration = serviceProvider.GetService<AppConfiguration>();
            // The layout model is built once per controller instance from the executing assembly's
            // version and the branding settings, and every view this controller renders reuses it.
            _layoutViewModel = new LayoutViewModel
            {
                VersionInfo = new VersionInfo(oauthServerAssembly.GetName().Version),
                ProductName = customizationConfiguration.ProductName,
                LogoUrl = customizationConfiguration.LogoUrl,
                BackgroundImageUrl = customizationConfiguration.BackgroundImageUrl
            };

            _serverConfiguration = serviceProvider.GetService<ServerConfiguration>();
            _stringLocalizer = serviceProvider.GetService<IStringLocalizer<AccountController>>();
        }

        [HttpGet]
        public async Task<IActionResult> Login(string returnUrl, string errorId = null)
        {
            // Tells the dispatcher what kind of failure occurred. It stays "error" for a normal
            // page and switches to "silent" once the model reports a silent login, so later
            // exceptions are routed differently.
            var actionToPerformOnError = "error";
            try
            {
                // The ?. on the next line passes a null error text when no error context is
                // returned for errorId.
                var errorMessage = await _interaction.GetErrorContextAsync(errorId);
                var loginViewModel = await _loginViewModelBuilder.BuildAsync(returnUrl, errorMessage?.ErrorDescription);

                InitializeLayoutViewModel();

                // A silent login cannot show a form, so either a builder error or a login that is
                // not direct is turned into an exception for the catch below.
                if (loginViewModel.IsSilentLogin)
                {
                    actionToPerformOnError = "silent";

                    if (!string.IsNullOrEmpty(loginViewModel.ErrorMessage))
                    {
                        throw new InvalidOperationException(loginViewModel.ErrorMessage);
                    }

                    if (!loginViewModel.IsDirectLogin)
                    {
                        throw new InvalidOperationException(_stringLocalizer["error.cannot_perform_silent_login"]);
                    }
                }

                // A direct login skips the form and redirects to ExternalController's GET
                // Challenge. The anonymous object's property names must match that action's
                // parameter names for binding.
                if (loginViewModel.IsDirectLogin)
                {
                    return RedirectToAction(
                        "challenge",
                        "external",
                        new 
                        {
                            authenticationType = loginViewModel.AuthenticationType,
                            database = loginViewModel.Database,
                            returnUrl,
                            shouldSavePreferences = loginViewModel.ShouldSavePreferences
                        });
                }

                return View(loginViewModel);
            }
            catch (Exception exception)
            {
                // Any exception becomes whatever result the dispatcher returns, including the
                // deliberate ones thrown above. The dispatcher receives the action kind and the
                // original return URL.
                var errorResult = await _errorDispatcher.DispatchError(this, actionToPerformOnError, exception.Message, returnUrl);
                return errorResult;
            }
        }

        /// <summary>
        /// Signs out and shows the LoggedOut page. For an external provider this action runs twice:
        /// once to start the provider sign-out and once when the provider redirects back.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Logout(string logoutId)
        {
            var viewModel = await BuildLoggedOutViewModelAsync(logoutId);
            // A visitor without a session, including one coming back from the provider sign-out,
            // just sees the LoggedOut page.
            if (User?.Identity.IsAuthenticated != true)
            {
                return View("LoggedOut", viewModel);
            }

            // SignOutAsync without a scheme ends the default (local) session. User still holds
            // this request's principal afterwards, so the event can read the subject and display
            // name.
            await HttpContext.SignOutAsync();
            await _eventService.RaiseAsync(
                new UserLogoutSuccessEvent(User.GetSubjectId(), User.GetDisplayName()));

            // The provider's sign-out redirects back to this action with the same logout id. On
            // that second pass the user is unauthenticated and the first branch returns the view.
            if (viewModel.TriggerExternalSignout)
            {
                var url = Url.Action("Logout", new { logoutId = viewModel.LogoutId });
                return SignOut(
                    new AuthenticationProperties { RedirectUri = url },
                    viewModel.ExternalAuthenticationType);
            }

            return View("LoggedOut", viewModel);
        }

        /// <summary>
        /// Copies the logout context into the view model. ClientName falls back to ClientId when
        /// the client has no name, and every field is null when no context exists for logoutId.
        /// </summary>
        private async Task<LoggedOutViewModel> BuildLoggedOutViewModelAsync(string logoutId)
        {
            var logoutRequest = await _interaction.GetLogoutContextAsync(logoutId);
            var viewModel = new LoggedOutViewModel
            {
                PostLogoutRedirectUri = logoutRequest?.PostLogoutRedirectUri,
                ClientName = string.IsNullOrEmpty(logoutRequest?.ClientName)
                ? logoutRequest?.ClientId
                : logoutRequest.ClientName,
                SignOutIframeUrl = logoutRequest?.SignOutIFrameUrl,
                LogoutId = logoutId
            };

            InitializeLayoutViewModel();

            // External sign-out is prepared only for a signed-in user whose idp claim names a
            // scheme other than "local" and whose handler supports sign-out.
            if (User?.Identity.IsAuthenticated ?? false)
            {
                var authenticationType = User.FindFirst("idp")?.Value;
                if (authenticationType != null && authenticationType != "local")
                {
                    var handler = await HttpContext.GetSchemeSupportsSignOutAsync(authenticationType);
                    if (handler)
                    {
                        // The provider round trip needs a logout id to return with. When the
                        // request carried none, a new logout context is created so the client
                        // details survive.
                        if (viewModel.LogoutId == null)
                        {
                            viewModel.LogoutId = await _interaction.CreateLogoutContextAsync();
                        }

                        viewModel.ExternalAuthenticationType = authenticationType;
                    }
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Handles only the "local" authentication type. Any other type, an invalid model or a
        /// failed validation falls through and re-renders the form with an error.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginInputModel model)
        {
            // The return URL must be either a known authorization request or a local path, so the
            // Redirect below can target nothing else. Otherwise the action throws before it
            // handles any credentials.
            var context = await _interaction.GetAuthorizationContextAsync(model.ReturnUrl);
            if (context == null && !Url.IsLocalUrl(model.ReturnUrl))
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Parameter '{0}' is invalid.",
                        nameof(model.ReturnUrl)));
            }

            if (ModelState.IsValid && model.AuthenticationType == "local")
            {
                try
                {
                    // The password arrives encrypted. A decryption failure throws inside this try
                    // and is handled like bad credentials.
                    var credentialsValidationContext = new InnovatorUserCredentialsValidationContext
                    {
                        UserName = model.Username,
                        Database = model.Database,
                        Password = _serverConfiguration.SigningCertificate.DecryptWithPrivateKey(model.EncryptedPassword)
                    };

                    // Failed validation is expected as an exception, which the catch below
                    // handles. The claims use the user name and database from the result, not the
                    // submitted values.
                    var validationResult = await _userCredentialsValidator.ValidateInnovatorUserCredentialsAsync(credentialsValidationContext);
                    await _eventService.RaiseAsync(
                        new UserLoginSuccessEvent(
                            validationResult.UserName,
                            validationResult.UserName,
                            validationResult.UserName,
                            true));

                    var claims = new Claim[]
                    {
                        new Claim("username", validationResult.UserName),
                        new Claim("database", validationResult.Database)
                    };

                    var user = new IdentityServerUser(validationResult.UserName)
                    {
                        DisplayName = validationResult.UserName,
                        AdditionalClaims = claims
                    };

                    // Issues the local session under the default scheme. Preferences are saved
                    // only after this succeeds.
                    await HttpContext.SignInAsync(user);

                    if (model.ShouldSavePreferences)
                    {
                        _userPreferencesStore.SetValue("AuthenticationType", model.AuthenticationType);
                        _userPreferencesStore.SetValue("Database", model.Database);
                    }

                    return Redirect(model.ReturnUrl);
                }
                catch (Exception ex)
                {
                    // Every exception raises the same failure event and adds its message as a
                    // model-level error, which BuildLoginViewModelAsync then shows.
                    await _eventService.RaiseAsync(
                        new UserLoginFailureEvent(model.Username, "Invalid credentials"));

                    ModelState.AddModelError(string.Empty, ex.Message);
                }
            }

            var loginViewModel = await BuildLoginViewModelAsync(model);
            // Drops the posted encrypted password from ModelState so its value and errors are not
            // carried into the re-rendered form.
            ModelState.Remove(nameof(model.EncryptedPassword));

            return View(loginViewModel);
        }

        private async Task<LoginViewModel> BuildLoginViewModelAsync(LoginInputModel model)
        {
            // Takes the first error of the first ModelState entry, and null when that entry has no
            // errors.
            var errorMessage = ModelState.Values.Select(value => value?.Errors.FirstOrDefault()?.ErrorMessage).FirstOrDefault();
            var loginViewModel = await _loginViewModelBuilder.BuildAsync(model.ReturnUrl, errorMessage);

            InitializeLayoutViewModel();

            // Only the user name is put back into the form. The password has to be entered again.
            loginViewModel.Username = model.Username;

            return loginViewModel;
        }

        /// <summary>
        /// The key "LayoutViewModel" is the name under which the views look up the layout model.
        /// </summary>
        private void InitializeLayoutViewModel()
        {
            ViewData["LayoutViewModel"] = _layoutViewModel;
        }
    }
}
