/*
 * Starts a conversion task on the agent service and waits for the answer. It reads the
 * AgentServiceUrl operating parameter and builds a form-encoded POST of taskId and ruleName to
 * Conversion/Start under that address. It signs the request with an impersonation token for the
 * current user and database, then sends it synchronously. Any status outside the success range
 * becomes an exception, so the caller never has to inspect the response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Aras.IOM.ServerExtensions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities.AgentService
{
    /// <summary>
    /// Posts the task to the agent service's Conversion/Start, whose address is the operating
    /// parameter AgentServiceUrl, with a token impersonating the logged-on user.
    /// </summary>
    internal sealed class AgentClient : IAgentClient
    {
        /// <summary>
        /// One HttpClient is shared by every instance and call rather than created per request.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly IServerEnvironment _serverEnvironment;
        private readonly IDatabase _database;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IInnovatorContext _context;
        private readonly IAuthenticatorFactory _authenticatorFactory;

        public AgentClient(IServerEnvironment serverEnvironment, IDatabase database, ILogonUserInfo logonUserInfo,
            IInnovatorContext context, IAuthenticatorFactory authenticatorFactory)
        {
            _serverEnvironment = serverEnvironment;
            _database = database;
            _logonUserInfo = logonUserInfo;
            _context = context;
            _authenticatorFactory = authenticatorFactory;
        }

        public void StartConversion(string taskId, string ruleName)
        {
            string agentUrl = (string)_serverEnvironment.ServerConfig.GetOperatingParameter("AgentServiceUrl", null);
            if (string.IsNullOrEmpty(agentUrl))
            {
                throw new InvalidOperationException("The operating parameter AgentServiceUrl is not set");
            }

            // Trimming slashes and appending exactly one keeps Conversion/Start under the base
            // path: a base ending in .../agent or .../agent/ both resolve to
            // .../agent/Conversion/Start, while without the trailing slash the relative Uri would
            // replace the agent segment.
            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(agentUrl.TrimEnd('/') + "/"), "Conversion/Start"))
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["taskId"] = taskId, ["ruleName"] = ruleName })
            };
            // The token passed is null when the context carries no TokenValidationInfo.
            _authenticatorFactory.CreateImpersonateAuthenticator(_logonUserInfo.ArasUser, _database.Id, _context.TokenValidationInfo?.Token)
                .PreAuthenticate(request);

            using HttpResponseMessage response = HttpClient.Send(request);
            // A non-success status throws HttpRequestException.
            response.EnsureSuccessStatusCode();
        }
    }
}
