/*
 * Runs a sign-in check that needs no session and returns an empty XML document. The user name and
 * password come from request headers and are URL-decoded. The password is then brought to the hash
 * form the authentication service expects. The service is called with options that ignore password
 * expiry, mark the call as user-action validation and skip licence consumption. The action has no
 * failure branch of its own.
 */
using Aras.Server.Configuration;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Authentication;
using Aras.Server.Filters;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Aras.Server.Controllers;

[ApiController]
[Sessionless]
[Route("/Authenticate.aspx")]
[DatabaseResourceFilter]
[InnovatorXmlExceptionHandlingFilter]
internal class AuthenticateController : ControllerBase
{
    private readonly IAuthenticateInternal _authenticateInternal;
    private readonly IPasswordHashAlgorithmProvider _passwordHashAlgorithmProvider;
    private readonly AuthenticationOptions _authenticationOptions;

    public AuthenticateController(
        IAuthenticateInternal authenticateInternal,
        IPasswordHashAlgorithmProvider passwordHashAlgorithmProvider,
        IOptions<AuthenticationOptions> authenticationOptions)
    {
        _authenticateInternal = authenticateInternal;
        _passwordHashAlgorithmProvider = passwordHashAlgorithmProvider;
        _authenticationOptions = authenticationOptions.Value;
    }

    [HttpGet]
    [HttpPost]
    [ResponseCache(NoStore = true)]
    [TokenValidationInfoCheckFilter]
    [Produces("application/xml")]
    public ActionResult Authenticate(
        [FromHeader(Name = "AUTHUSER")] string authUser,
        [FromHeader(Name = "AUTHPASSWORD")] string authPassword)
    {
        // The user name is URL-decoded here and the password inside PasswordHash; the third
        // constructor argument is always an empty string.
        _authenticateInternal.Authenticate(
            new BaseAuthenticateInfo(System.Net.WebUtility.UrlDecode(authUser), PasswordHash(authPassword), ""),
            new PerformAuthenticationOptions { IgnorePasswordExpiring = true, IsValidateUserAction = true, SkipConsumeLicense = true }
        );

        return new ObjectResult(BaseXml.CreateNewXMLDocument("<Empty/>"));
    }

    /// <summary>
    /// Returns null when the password header is absent. Otherwise it returns the decoded value,
    /// hashed unless it may pass through as a ready-made hash.
    /// </summary>
    private string PasswordHash(string password)
    {
        string passwordHash = null;

        if (password is not null)
        {
            passwordHash = System.Net.WebUtility.UrlDecode(password);
            // When AuthenticateWithPasswordHash is off, isHash is false whatever the value looks
            // like, so even a 32-character MD5-shaped string is hashed again.
            bool isHash = _authenticationOptions.AuthenticateWithPasswordHash &&
                          (Cryptography.Hashes.Md5.IsHash(passwordHash) || Cryptography.Hashes.Sha256.IsHash(passwordHash));

            if (!isHash)
            {
                var algorithm = _passwordHashAlgorithmProvider.GetPasswordHashAlgorithm();

                // The name check is exact and case-sensitive: "MD5" selects MD5, while any other
                // name, "md5" included, falls through to SHA-256.
                passwordHash = algorithm.HashAlgorithmName == "MD5"
                    ? Cryptography.Hashes.Md5.ComputeHash(passwordHash)
                    : Cryptography.Hashes.Sha256.ComputeHash(passwordHash);
            }
        }

        return passwordHash;
    }
}
