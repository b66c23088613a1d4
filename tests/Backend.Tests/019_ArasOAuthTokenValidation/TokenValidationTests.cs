/*
 * Checks bearer-token validation end to end. Each case signs a JSON web token with a self-signed
 * RSA certificate and starts a fresh in-memory web app that registers and uses token validation
 * with that certificate. It then sends one request carrying the token. A valid token reaches the
 * terminal handler and gets its text back; an expired token, or one for another audience, gets 401
 * with invalid_token in the WWW-Authenticate header.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.OAuthTokenValidation;

public class TokenValidationTests
{
    private const string Issuer = "https://localhost/oauthserver";
    private static readonly X509Certificate2 Certificate = CreateCertificate();

    /// <summary>
    /// The certificate is valid from a day before to a day after creation, so it holds for the run;
    /// its key signs every token, and the options name it as the signing certificate.
    /// </summary>
    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=token-validation-test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    /// <summary>
    /// NotBefore and IssuedAt sit two hours before expiry: a token expiring in an hour became valid
    /// an hour ago, and one expiring an hour ago became valid three hours ago and is already
    /// expired.
    /// </summary>
    private static string CreateToken(string audience, DateTime expires) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = Issuer,
        Audience = audience,
        NotBefore = expires.AddHours(-2),
        IssuedAt = expires.AddHours(-2),
        Expires = expires,
        SigningCredentials = new SigningCredentials(new X509SecurityKey(Certificate), SecurityAlgorithms.RsaSha256),
    });

    private static async Task<HttpResponseMessage> SendAsync(string token)
    {
        // Zero clock skew leaves no grace period, so expiry is judged against the exact time.
        var options = new TokenValidationOptions { Issuer = Issuer, SigningCertificate = Certificate, ClockSkew = TimeSpan.Zero };
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // The same options instance is registered as a service and passed to UseTokenValidation,
        // so both see one configuration.
        builder.Services.AddSingleton(options);
        builder.Services.AddTokenValidation();
        var app = builder.Build();
        app.UseTokenValidation(options);
        app.Run(context => context.Response.WriteAsync("validated"));
        await app.StartAsync();
        var request = new HttpRequestMessage(HttpMethod.Get, "/");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await app.GetTestClient().SendAsync(request);
    }

    [Fact]
    public async Task TokenSignedWithConfiguredKeyIsAccepted()
    {
        // The accepted audience is the issuer followed by /resources; the rejected case below
        // changes only the path to show the audience is checked.
        var response = await SendAsync(CreateToken(Issuer + "/resources", DateTime.UtcNow.AddHours(1)));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("validated", await response.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData(Issuer + "/resources", -1)]
    [InlineData("https://localhost/other/resources", 1)]
    public async Task ExpiredTokenOrWrongAudienceIsRejected(string audience, int expiresInHours)
    {
        var response = await SendAsync(CreateToken(audience, DateTime.UtcNow.AddHours(expiresInHours)));

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Contains("invalid_token", response.Headers.WwwAuthenticate.ToString());
    }
}
