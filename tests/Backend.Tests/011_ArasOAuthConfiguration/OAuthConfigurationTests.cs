/*
 * Tests how OAuth settings are read in two ways: from an XML config file through
 * ConfigurationReader or Utils.TryInitializeConfigurationReader, and from IConfiguration keys
 * through AddOAuthServerConfiguration, AddOAuthClientConfiguration and
 * AddTokenValidationConfiguration. The constructor makes one self-signed certificate and writes it
 * into a temporary folder twice, once without a password and once protected by "pw". Each config
 * refers to one of these files, and comparing thumbprints shows that the intended file was loaded.
 * WriteConfig always overwrites the same OAuth.config path, so a test must write its own config
 * before it reads one. Dispose deletes the folder and everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Aras.Cryptography;
using Aras.OAuth.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.OAuthConfiguration;

public class OAuthConfigurationTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder. The XML tests point at it only with relative
    /// filePath values such as signing.pfx, and they expect the certificate to be found next to
    /// OAuth.config.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("oauth-config").FullName;
    private readonly X509Certificate2 _certificate;

    public OAuthConfigurationTests()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=oauth-config-test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The validity window runs from one day back to one day ahead, so the certificate is valid
        // at the moment the tests run.
        _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // signing.pfx has no password. client.pfx holds the same certificate behind the password
        // "pw", which the client test supplies only through the decryptor.
        File.WriteAllBytes(Path.Combine(_folder, "signing.pfx"), _certificate.Export(X509ContentType.Pfx));
        File.WriteAllBytes(Path.Combine(_folder, "client.pfx"), _certificate.Export(X509ContentType.Pfx, "pw"));
    }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Passing declared false leaves out configSections, so nothing handles the oauth element.
    /// MissingSectionIsReportedAndOtherErrorsThrow relies on this case.
    /// </summary>
    private string WriteConfig(string oauth, bool declared = true)
    {
        string path = Path.Combine(_folder, "OAuth.config");
        File.WriteAllText(path, "<configuration>" + (declared ? "<configSections>" +
            "<section name=\"oauth\" type=\"Aras.OAuth.Configuration.OAuthSection, Aras.OAuth.Configuration\" />" +
            "</configSections>" : "") + oauth + "</configuration>");
        return path;
    }

    /// <summary>
    /// Removes the fixed prefix from a value; for example, "encrypted:pw" becomes "pw", the
    /// password of client.pfx. Substring throws for any value shorter than the prefix.
    /// </summary>
    private sealed class PrefixDecryptor : IConfigDecryptor
    {
        public string Decrypt(string value) => value.Substring("encrypted:".Length);
    }

    [Fact]
    public void ServerSectionGivesClientRegistriesScopesCookieAndSigningCertificate()
    {
        string path = WriteConfig(@"<oauth serverId=""OAuthServer""><server>
            <clientRegistries>
              <clientRegistry id=""InnovatorClient"" requirePkce=""true"">
                <tokenLifetime accessTokenLifetime=""600"" refreshTokenOneTimeOnly=""false"" />
                <secrets>
                  <secret type=""JwtBearerAssertionServerSecret""><certificate sourceType=""File"" filePath=""signing.pfx"" /></secret>
                  <secret type=""SharedSecret"" />
                </secrets>
                <allowedScopes><scope name=""Innovator"" /><scope name=""offline_access"" /></allowedScopes>
                <allowedGrantTypes><grantType name=""authorization_code"" /></allowedGrantTypes>
                <allowedCorsOrigins><origin value=""https://client"" /></allowedCorsOrigins>
                <redirectUris><redirectUri value=""https://client/signin"" /></redirectUris>
                <postLogoutRedirectUris><redirectUri value=""https://client/signout"" /></postLogoutRedirectUris>
                <frontChannelLogoutUri value=""https://client/front"" />
              </clientRegistry>
              <clientRegistry id=""Disabled"" enabled=""false"" />
            </clientRegistries>
            <scopes><scope name=""Innovator"" /></scopes>
            <authenticationCookie cookieName=""Test"" cookieLifetime=""60"" />
            <tokenSigning><certificate sourceType=""File"" filePath=""signing.pfx"" /></tokenSigning>
          </server></oauth>");

        // The reader reports, one flag each, which of the server, client and tokenValidation parts
        // are present. Only server is given here.
        Assert.True(Utils.TryInitializeConfigurationReader(path, "oauth", out IConfigurationReader reader));
        Assert.True(reader.HasServerConfiguration);
        Assert.False(reader.HasClientConfiguration);
        Assert.False(reader.HasTokenValidationConfiguration);
        var server = reader.GetServerConfiguration();

        Assert.Equal("OAuthServer", server.ServerId);
        Assert.Equal(new[] { "Innovator" }, server.Scopes);
        // The config sets no absolute-expiration attribute, so the expected false is the default.
        Assert.Equal(("Test", 60, false), (server.AuthenticationCookie.CookieName, server.AuthenticationCookie.CookieLifetime, server.AuthenticationCookie.CookieAbsoluteExpiration));
        Assert.Equal(_certificate.Thumbprint, server.SigningCertificate.Thumbprint);
        var registries = server.ClientRegistries.ToList();
        // Registries keep their XML order, and enabled="false" still produces an entry.
        Assert.Equal(new[] { "InnovatorClient", "Disabled" }, registries.Select(r => r.Id));
        var client = registries[0];
        Assert.True(client.Enabled && client.RequirePKCE);
        Assert.False(registries[1].Enabled);
        // The config gives no values for 300 and true, so they are the defaults for identity token
        // lifetime and refresh absolute expiration.
        Assert.Equal((600, 300, false, true), (client.TokenLifetime.AccessTokenLifetime, client.TokenLifetime.IdentityTokenLifetime,
            client.TokenLifetime.RefreshTokenOneTimeOnly, client.TokenLifetime.RefreshTokenAbsoluteExpiration));
        // Two secrets are listed, but only the certificate-backed one comes back; the test expects
        // the SharedSecret entry to be dropped.
        var secret = Assert.IsType<CertificateSecret>(Assert.Single(client.Secrets));
        Assert.Equal(_certificate.Thumbprint, secret.Certificate.Thumbprint);
        Assert.Equal(new[] { "Innovator", "offline_access" }, client.AllowedScopes);
        Assert.Equal(new[] { "authorization_code" }, client.AllowedGrantTypes);
        Assert.Equal(new[] { "https://client" }, client.AllowedCorsOrigins);
        Assert.Equal(new[] { "https://client/signin" }, client.RedirectUris);
        Assert.Equal(new[] { "https://client/signout" }, client.PostLogoutRedirectUris);
        Assert.Equal("https://client/front", client.FrontChannelLogoutUri);
    }

    [Fact]
    public void ClientAndTokenValidationSectionsGiveSecretScopesCacheAndDecryptedCertificate()
    {
        // The password attribute goes through the decryptor before client.pfx is opened. Without
        // PrefixDecryptor, the password "encrypted:pw" would not match.
        string path = WriteConfig(@"<oauth serverId=""https://server/oauth"">
            <client id=""InnovatorServer"">
              <secret type=""JwtBearerAssertionClientSecret"">
                <certificate sourceType=""File"" filePath=""client.pfx"" password=""encrypted:pw"" />
                <tokenLifetime assertionTokenLifetime=""120"" />
              </secret>
              <serverLocation url=""https://server/oauth"" />
            </client>
            <tokenValidation clockSkew=""60"">
              <requiredScopes><scope name=""Innovator"" onUrl=""/Server"" /></requiredScopes>
              <certificate sourceType=""File"" filePath=""signing.pfx"" />
              <cache enabled=""true"" duration=""600"" />
            </tokenValidation></oauth>");
        IConfigurationReader reader = new ConfigurationReader(path, "oauth", new PrefixDecryptor());

        var client = reader.GetClientConfiguration();
        Assert.Equal(("https://server/oauth", "InnovatorServer", "https://server/oauth"), (client.ServerId, client.Id, client.ServerLocationUrl));
        var secret = Assert.IsType<CertificateSecret>(client.Secret);
        Assert.Equal(120, secret.AssertionTokenLifetime);
        Assert.Equal(_certificate.Thumbprint, secret.Certificate.Thumbprint);

        var validation = reader.GetTokenValidationConfiguration();
        Assert.Equal(TimeSpan.FromSeconds(60), validation.ClockSkew);
        Assert.True(validation.CacheConfiguration.Enabled);
        // The attributes are read as seconds: clockSkew 60 gives 60 seconds, and a duration of 600
        // gives 600 s = 10 minutes.
        Assert.Equal(TimeSpan.FromMinutes(10), validation.CacheConfiguration.Duration);
        var scope = Assert.Single(validation.RequiredScopes);
        Assert.Equal(("Innovator", "/Server"), (scope.Name, scope.OnUrl));
        Assert.Equal(_certificate.Thumbprint, validation.Certificate.Thumbprint);
    }

    [Fact]
    public void ClientSecretOfAnotherTypeGivesNoSecret()
    {
        // A secret type other than JwtBearerAssertionClientSecret gives a null Secret rather than
        // an error.
        string path = WriteConfig(@"<oauth><client id=""c""><secret type=""Shared"" /></client></oauth>");
        IConfigurationReader reader = new ConfigurationReader(path, "oauth");
        Assert.Null(reader.GetClientConfiguration().Secret);
    }

    [Fact]
    public void MissingSectionIsReportedAndOtherErrorsThrow()
    {
        // Only an undeclared section counts as a soft failure and returns false. An unknown
        // attribute on a declared section throws instead.
        Assert.False(Utils.TryInitializeConfigurationReader(WriteConfig("", declared: false), "oauth", out _));
        Assert.Throws<System.Configuration.ConfigurationErrorsException>(() =>
            Utils.TryInitializeConfigurationReader(WriteConfig(@"<oauth unknown=""1"" />"), "oauth", out _));
    }

    [Fact]
    public void StoreCertificateWithoutStoreFieldsFailsOnFirstUse()
    {
        // Reading the section succeeds even though the store fields are missing; the error appears
        // only when Certificate is read, so the certificate is loaded on first access.
        string path = WriteConfig(@"<oauth><tokenValidation><certificate sourceType=""CertificateStore"" /></tokenValidation></oauth>");
        var validation = ((IConfigurationReader)new ConfigurationReader(path, "oauth")).GetTokenValidationConfiguration();
        Assert.Throws<InvalidOperationException>(() => validation.Certificate);
    }

    /// <summary>
    /// Indexed keys such as "Clients:0:ClientId" bind as list elements when the options are bound.
    /// </summary>
    private static IConfiguration Settings(params (string Key, string Value)[] values) =>
        new ConfigurationBuilder().AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value))).Build();

    [Fact]
    public void ServerOptionsGiveJwtSecretsOnlyAndFixedAssertionLifetime()
    {
        // Secrets:0 has a certificate but no Type, and Secrets:1 is a SharedSecret. The test
        // expects only the certificate secret to survive.
        var settings = Settings(
            ("OAuthServer:IssuerUri", "https://server/oauth"),
            ("OAuthServer:Scopes:0", "Innovator"),
            ("OAuthServer:TokenSigningCertificate:FilePath", Path.Combine(_folder, "signing.pfx")),
            ("OAuthServer:Clients:0:ClientId", "InnovatorServer"),
            ("OAuthServer:Clients:0:TokenLifetime:AccessTokenLifetime", "900"),
            ("OAuthServer:Clients:0:Secrets:0:Certificate:FilePath", Path.Combine(_folder, "signing.pfx")),
            ("OAuthServer:Clients:0:Secrets:1:Type", "SharedSecret"));
        var services = new ServiceCollection();

        // The call builds and validates the configuration at once, returns it, and registers that
        // same instance, which is why Assert.Same holds.
        var server = services.AddOAuthServerConfiguration("OAuthServer", settings);

        Assert.Same(server, services.BuildServiceProvider().GetRequiredService<ServerConfiguration>());
        Assert.Equal("https://server/oauth", server.ServerId);
        // No cookie or assertion lifetime is configured, so "Aras.OAuth" and 300 are the values
        // the test expects when they are absent.
        Assert.Equal("Aras.OAuth", server.AuthenticationCookie.CookieName);
        var client = Assert.Single(server.ClientRegistries);
        Assert.Equal((900, 300), (client.TokenLifetime.AccessTokenLifetime, client.TokenLifetime.AssertionTokenLifetime));
        var secret = Assert.IsType<CertificateSecret>(Assert.Single(client.Secrets));
        Assert.Equal(_certificate.Thumbprint, secret.Certificate.Thumbprint);
    }

    /// <summary>
    /// Each row adds one key. The Throws wraps the registration call itself, so server options are
    /// validated during AddOAuthServerConfiguration and not on resolution.
    /// </summary>
    [Theory]
    [InlineData("OAuthServer:IssuerUri", "x", "'TokenSigningCertificate' is absent")]
    [InlineData("OAuthServer:Clients:0:Enabled", "true", "'Client.ClientId' is absent")]
    [InlineData("OAuthServer:Clients:0:ClientId", "c", "'Secret.Certificate' is absent. Check the 'c' client registration")]
    [InlineData("OAuthServer:TokenSigningCertificate:SourceType", "CertificateStore", "'StoreName' is absent")]
    [InlineData("OAuthServer:TokenSigningCertificate:SourceType", "File", "'FilePath' is absent")]
    public void InvalidServerOptionsAreRejected(string key, string value, string message)
    {
        var pairs = new List<(string, string)> { (key, value) };
        // Extra pairs satisfy the earlier checks, so the row's own check is the first to fail. The
        // ClientId row gets a signing certificate and a jwt-bearer secret without a certificate,
        // so it fails on 'Secret.Certificate'.
        if (key.Contains("Clients:0:ClientId"))
        {
            pairs.Add(("OAuthServer:TokenSigningCertificate:FilePath", "signing.pfx"));
            pairs.Add(("OAuthServer:Clients:0:Secrets:0:Type", "urn:ietf:params:oauth:client-assertion-type:jwt-bearer"));
        }
        else if (key.Contains("Clients"))
        {
            // The Enabled row gets only a signing certificate, so the first failure is the missing
            // ClientId.
            pairs.Add(("OAuthServer:TokenSigningCertificate:FilePath", "signing.pfx"));
        }

        var error = Assert.Throws<OptionsValidationException>(() =>
            new ServiceCollection().AddOAuthServerConfiguration("OAuthServer", Settings(pairs.ToArray())));
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void ClientAndTokenValidationOptionsAreRegistered()
    {
        // The key AssertionLifetime is the source of the AssertionTokenLifetime of 120 asserted
        // below.
        var settings = Settings(
            ("OAuthClient:ClientId", "InnovatorServer"),
            ("OAuthClient:Secret:AssertionLifetime", "120"),
            ("OAuthClient:Secret:Certificate:FilePath", Path.Combine(_folder, "signing.pfx")),
            ("OAuthClient:ServerLocation:Url", "https://server/oauth"),
            ("TokenValidation:Certificate:FilePath", Path.Combine(_folder, "signing.pfx")),
            ("TokenValidation:Cache:Enabled", "true"),
            ("TokenValidation:RequiredScopes:0:Name", "Innovator"));
        var provider = new ServiceCollection()
            .AddOAuthClientConfiguration("OAuthClient", settings)
            .AddTokenValidationConfiguration("TokenValidation", settings)
            .BuildServiceProvider();

        var client = provider.GetRequiredService<ClientConfiguration>();
        // No server id is set, so "OAuthServer" is the default for both client and token
        // validation. ClockSkew and cache duration default to 5 minutes.
        Assert.Equal(("OAuthServer", "InnovatorServer", "https://server/oauth"), (client.ServerId, client.Id, client.ServerLocationUrl));
        var secret = Assert.IsType<CertificateSecret>(client.Secret);
        Assert.Equal(120, secret.AssertionTokenLifetime);
        Assert.Equal(_certificate.Thumbprint, secret.Certificate.Thumbprint);
        var validation = provider.GetRequiredService<TokenValidationConfiguration>();
        Assert.Equal(("OAuthServer", TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5)), (validation.ServerId, validation.ClockSkew, validation.CacheConfiguration.Duration));
        Assert.Equal("Innovator", Assert.Single(validation.RequiredScopes).Name);
        Assert.Equal(_certificate.Thumbprint, validation.Certificate.Thumbprint);
    }

    [Theory]
    [InlineData("OAuthClient:Audience", "x", "'ClientId' is absent")]
    [InlineData("TokenValidation:ClockSkew", "1", "'Certificate' is absent")]
    [InlineData("TokenValidation:RequiredScopes:0:OnUrl", "/x", "'RequiredScope.Name' is absent")]
    public void InvalidClientAndTokenValidationOptionsAreRejected(string key, string value, string message)
    {
        // The RequiredScopes row also gets a certificate, so the scope-name check fails rather
        // than the certificate check.
        var settings = key.Contains("RequiredScopes")
            ? Settings((key, value), ("TokenValidation:Certificate:FilePath", "signing.pfx"))
            : Settings((key, value));
        var services = new ServiceCollection();
        if (key.StartsWith("OAuthClient"))
        {
            services.AddOAuthClientConfiguration("OAuthClient", settings);
        }
        else
        {
            services.AddTokenValidationConfiguration("TokenValidation", settings);
        }

        // Here registration alone does not throw. The validation error appears only when the
        // configuration object is resolved from the provider.
        var provider = services.BuildServiceProvider();
        // The cast to object gives both branches of the conditional one type.
        var error = Assert.Throws<OptionsValidationException>(() => key.StartsWith("OAuthClient")
            ? provider.GetRequiredService<ClientConfiguration>()
            : (object)provider.GetRequiredService<TokenValidationConfiguration>());
        Assert.Contains(message, error.Message);
    }
}
