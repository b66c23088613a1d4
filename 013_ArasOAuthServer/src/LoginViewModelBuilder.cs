/*
 * Prepares the login page for one authorization request. BuildAsync resolves returnUrl to the
 * request and gathers the database list and authentication schemes. It then picks the database and
 * authentication type, letting acr values from the request win over preference cookies and
 * replacing each invalid choice with a localized error. From the chosen values, login_hint and the
 * prompt acr value, it decides which fields are shown and editable and whether login may proceed
 * without user input. The three private helpers build the type list and read the key/value acr
 * entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Localization;
using IdentityServer4.Models;
using IdentityServer4.Services;
using Aras.OAuth.Configuration;

namespace Aras.OAuth.Server
{
    internal class LoginViewModelBuilder : ILoginViewModelBuilder
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IAuthenticationSchemeProvider _schemeProvider;
        private readonly IDbListProvider _dbListProvider;
        private readonly IUserPreferencesStore _userPreferencesStore;
        private readonly ServerConfiguration _serverConfiguration;
        private readonly AppConfiguration _appConfiguration;
        private readonly IStringLocalizer _stringLocalizer;

        public LoginViewModelBuilder(
            IIdentityServerInteractionService interaction,
            IAuthenticationSchemeProvider schemeProvider,
            IDbListProvider dbListProvider,
            IUserPreferencesStore userPreferencesStore,
            ServerConfiguration serverConfiguration,
            AppConfiguration appConfiguration,
            IStringLocalizer<LoginViewModelBuilder> stringLocalizer)
        {
            _interaction = interaction;
            _schemeProvider = schemeProvider;
            _dbListProvider = dbListProvider;
            _userPreferencesStore = userPreferencesStore;
            _serverConfiguration = serverConfiguration;
            _appConfiguration = appConfiguration;
            _stringLocalizer = stringLocalizer;
        }

        public async Task<LoginViewModel> BuildAsync(string returnUrl, string errorMessage)
        {
            // load request context
            AuthorizationRequest request = await _interaction.GetAuthorizationContextAsync(returnUrl);
            // GetAuthorizationContextAsync gives null when returnUrl is not a valid authorize
            // request, and nothing can be built without it.
            if (request == null)
            {
                throw new System.InvalidOperationException("Authorization request is invalid.");
            }

            // load available authentication schemes
            IEnumerable<AuthenticationScheme> schemes = await _schemeProvider.GetAllSchemesAsync();

            // load available databases
            IEnumerable<string> dbs;
            dbs = await _dbListProvider.GetDbListAsync();

            // build authentication types list
            IEnumerable<AuthenticationTypeInfo> authenticationTypeInfos = CreateAuthenticationTypeInfosList(schemes);
            // Lazy projection over the list of type infos; it is used for the preference-cookie
            // match and the show/hide checks below.
            IEnumerable<string> authenticationTypes = authenticationTypeInfos.Select(authTypeInfo => authTypeInfo.AuthenticationType);

            // build login view model
            var vm = new LoginViewModel
            {
                ReturnUrl = returnUrl,
                Databases = dbs,
                AuthenticationTypeInfos = authenticationTypeInfos,
                CertificatePublicKey = _serverConfiguration.SigningCertificate.GetPublicKeyPem(),
                IsSilentLogin = false,
            };

            // get acr_values parameters
            IEnumerable<AcrValue> acrValues = GetAcrValues(request);
            // Materialized once, because GetAcrValues is lazy and would otherwise reparse every
            // acr string in each of the three lookups below.
            acrValues = acrValues.ToArray();
            string prompt = GetAcrValue(acrValues, "prompt");
            string database = GetAcrValue(acrValues, "database");
            string authenticationType = GetAcrValue(acrValues, "authentication_type");

            // get preferred authentication type and database
            bool shouldSavePreferences = true;
            // Becomes true only when no valid database came from the acr values; it later sets
            // CanChangeDatabase, so a database fixed by the request stays locked.
            bool dbHadBeenSelected = false;

            // acr param has priority over saved preferences
            if (!string.IsNullOrEmpty(database))
            {
                // Replaces the requested name with the list's own spelling, so acr 'PROD' matched
                // against 'Prod' yields 'Prod'; no match yields null and sets an error.
                database = dbs.FirstOrDefault(db => string.Equals(db, database, System.StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(database))
                {
                    errorMessage = _stringLocalizer["error.invalid_requested_database"];
                }
            }

            // if we had not got correct database name
            if (string.IsNullOrEmpty(database))
            {
                dbHadBeenSelected = true;
              // The cookie is read only when the request gave no valid database. A cookie naming a
              // database that is no longer listed leaves database null and sets an error.
              if (_userPreferencesStore.TryGetValue("Database", out database))
              {
                database = dbs.FirstOrDefault(db => string.Equals(db, database, System.StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(database))
                {
                  errorMessage = _stringLocalizer["error.invalid_preferred_database"];
                }
              }
            }
            // if we had got correct database name, preferences should not be saved
            else
            {
              shouldSavePreferences = false;
            }

            AuthenticationTypeInfo authenticationTypeInfo = null;
            // acr param has priority over saved preferences
            if (!string.IsNullOrEmpty(authenticationType))
            {
                // Matches either the scheme name or its display name, ignoring case; the scheme
                // name is copied out further down.
                authenticationTypeInfo = authenticationTypeInfos.FirstOrDefault(authTypeInfo =>
                    string.Equals(authTypeInfo.AuthenticationType, authenticationType, System.StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(authTypeInfo.DisplayName, authenticationType, System.StringComparison.OrdinalIgnoreCase));
                if (authenticationTypeInfo == null)
                {
                    authenticationType = null;
                    errorMessage = _stringLocalizer["error.invalid_requested_auth_type"];
                }
            }

            // if we had not got correct auth type name
            if (authenticationTypeInfo == null)
            {
              // This cookie match compares only AuthenticationType, not DisplayName, unlike the
              // acr match above; an absent or unmatched cookie leaves authenticationType null.
              if (_userPreferencesStore.TryGetValue("AuthenticationType", out authenticationType))
              {
                authenticationType = authenticationTypes.FirstOrDefault(authType => string.Equals(authType, authenticationType, System.StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(authenticationType))
                {
                  errorMessage = _stringLocalizer["error.invalid_preferred_auth_type"];
                }
              }
            }
            // if we had got correct auth type name, preferences should not be saved
            else
            {
                // A match on the display name is turned into the scheme name here.
                authenticationType = authenticationTypeInfo.AuthenticationType;
                shouldSavePreferences = false;
            }


            vm.ShouldSavePreferences = shouldSavePreferences;
            // With no valid or preferred database, the first listed one is preselected, or null if
            // the list is empty. The IsDirectLogin check below still uses the local variable, not
            // this fallback.
            vm.Database = database ?? dbs.FirstOrDefault();
            // The page shows 'local' when nothing was resolved, but the local variable stays null,
            // and that still blocks direct login below.
            vm.AuthenticationType = authenticationType ?? "local";

            // errorMessage starts as the caller's value and each check above may overwrite it, so
            // only the last failure found is shown.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                vm.ErrorMessage = errorMessage;
            }

            // determine wether to show auth types or not
            vm.ShowAuthenticationType = true;
            // Hidden when the chosen type is local or when local is the only type, meaning no
            // scheme has a display name.
            if (authenticationType == "local" ||
                (authenticationTypes.Count() == 1 && authenticationTypes.First() == "local"))
            {
                vm.ShowAuthenticationType = false;
            }

            vm.CanChangeDatabase = dbHadBeenSelected;

            vm.CanChangeAuthenticationType = true;
            // Any resolved type, whether from acr or cookie, locks the selector; the user may pick
            // only when neither source supplied one.
            if (authenticationType != null)
            {
                vm.CanChangeAuthenticationType = false;
            }

            vm.CanChangeUsername = true;

            // set username from login_hint param
            if (!string.IsNullOrEmpty(request.LoginHint))
            {
                // value which had been received from request cannot be modified by user
                vm.CanChangeUsername = false;
                vm.Username = request.LoginHint;
            }

            // if request contains such prompt param, all parameters should be shown and be able to change
            if (prompt == "select_account")
            {
                vm.ShowAuthenticationType = true;
                vm.CanChangeAuthenticationType = true;
                vm.CanChangeDatabase = true;
                vm.CanChangeUsername = true;
            }
            // if request contains such prompt param, auth types should be shown
            else if (prompt == "login")
            {
                vm.ShowAuthenticationType = true;
            }

            // if request contains such prompt param, loading in background should be shown
            if (prompt == "silent")
            {
                vm.IsSilentLogin = true;
            }

            // if database had not been selected and there are several databases,
            // or authentication type is not set or is local,
            // or login or account selection is prompted,
            // or there is an error - we should keep login page opened and do not redirect anywhere
            if ((database == null && dbs.Count() > 1) ||
                authenticationType == null ||
                authenticationType == "local" ||
                prompt == "login" ||
                prompt == "select_account" ||
                !string.IsNullOrEmpty(errorMessage))
            {
                vm.IsDirectLogin = false;
            }
            else
            {
                vm.IsDirectLogin = true;
            }

            return vm;
        }

        private List<AuthenticationTypeInfo> CreateAuthenticationTypeInfosList(IEnumerable<AuthenticationScheme> schemes)
        {
            // 'local' always comes first and takes its display name from configuration, even when
            // no schemes exist.
            var authenticationTypeInfos = new List<AuthenticationTypeInfo>
            {
                new AuthenticationTypeInfo
                {
                    DisplayName = _appConfiguration.LocalAuthenticationDisplayName,
                    AuthenticationType = "local",
                }
            };

            // Schemes without a display name are left out of the list the user can choose from.
            authenticationTypeInfos.AddRange(schemes
                .Where(scheme => !string.IsNullOrEmpty(scheme.DisplayName))
                .Select(scheme => new AuthenticationTypeInfo
                {
                    DisplayName = scheme.DisplayName,
                    AuthenticationType = scheme.Name,
                })
                .ToList());

            return authenticationTypeInfos;
        }

        private static IEnumerable<AcrValue> GetAcrValues(AuthorizationRequest request)
        {
            return request.AcrValues
                .Select(acrValueString =>
                {
                    // Entries that cannot be parsed are dropped rather than failing the request.
                    if (!AcrValue.TryParse(acrValueString, out var acrValue))
                    {
                        return null;
                    }
                    return acrValue;
                })
                .Where(acrValue => acrValue != null);
        }

        private static string GetAcrValue(IEnumerable<AcrValue> acrValues, string acrName)
        {
            // The first entry with an exact, case-sensitive key match wins; a missing key gives
            // null.
            AcrValue acrValue = acrValues.FirstOrDefault(value => value.Key == acrName);
            return acrValue?.Value;
        }
    }
}
