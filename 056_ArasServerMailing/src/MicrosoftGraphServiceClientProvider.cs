/*
 * Builds a Microsoft Graph client that authenticates against the Azure public cloud with a client
 * secret credential, made from the tenant id, client id and secret in SmtpServerConfig. Each
 * GetClient call creates a new credential and a new client, and all of them share the injected
 * HttpClient.
 */
using Aras.Server.Core.ConfigSections;
using Aras.Server.Mailing.Abstractions;
using Azure.Identity;
using System.Net.Http;
using Microsoft.Graph;

namespace Aras.Server.Mailing;

internal class MicrosoftGraphServiceClientProvider(SmtpServerConfig smtpServerConfig, HttpClient httpClient) : IMicrosoftGraphServiceClientProvider
{
    private readonly SmtpServerConfig _smtpServerConfig = smtpServerConfig;
    private readonly HttpClient _httpClient = httpClient;

    public GraphServiceClient GetClient()
    {
        var options = new ClientSecretCredentialOptions
        {
            AuthorityHost = AzureAuthorityHosts.AzurePublicCloud
        };

        var clientSecretCredential = new ClientSecretCredential(
            _smtpServerConfig.TenantId, _smtpServerConfig.ClientId, _smtpServerConfig.ClientSecret, options);

        return new GraphServiceClient(_httpClient, clientSecretCredential);
    }
}
