/*
 * Enforces required OAuth scopes only on requests that carry token validation info. Endpoint
 * metadata validators are tried first, then the rules configured in the options. The first
 * provider that returns any validators decides the request: it lets it through only if every one
 * of its validators passes. A request with validation info that no provider covers is answered
 * 403, so both sources together must cover every authenticated path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation.ScopeValidation;
using Aras.OAuth.TokenValidation.ScopeValidation.Providers;

namespace Aras.OAuth.TokenValidation
{
    internal class RequiredScopeMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IScopeValidatorsProvider _endpointValidatorsProvider;
        private readonly IScopeValidatorsProvider _defaultValidatorsProvider;

        public RequiredScopeMiddleware(RequestDelegate next, RequiredScopeMiddlewareOptions options)
        {
            _next = next;
            _defaultValidatorsProvider = new MiddlewareOptionsScopeValidatorsProvider(options);
            _endpointValidatorsProvider = new EndpointScopeValidatorsProvider();
        }

        public async Task Invoke(HttpContext context)
        {
            var tokenValidationInfo = context.Get<TokenValidationInfo>(Constants.OwinEnvironment.TokenValidationInfo);
            // Without validation info in Items there is nothing to check, so the request continues
            // without any scope test.
            if (tokenValidationInfo == null)
            {
                await _next(context);
                return;
            }

            // Endpoint validators take precedence: when present, configured rules are not
            // consulted at all, even if they would be stricter.
            if (await TryValidateScopes(context, _endpointValidatorsProvider, tokenValidationInfo))
                return;

            if (await TryValidateScopes(context, _defaultValidatorsProvider, tokenValidationInfo))
                return;

            // Neither provider matched, so the request is denied rather than allowed by default.
            SetForbiddenResponse(context, tokenValidationInfo);
        }

        private async Task<bool> TryValidateScopes(HttpContext context, IScopeValidatorsProvider scopeValidatorsProvider,
            TokenValidationInfo tokenValidationInfo)
        {
            var scopeValidators = scopeValidatorsProvider.GetScopeValidators(context);
            // Returning false means this provider had no opinion, and the caller then tries the
            // next provider. Returning true means the response was already handled, either by
            // continuing the pipeline or by setting 403.
            if (scopeValidators != null && scopeValidators.Any())
            {
                var scopeValidationContext = new ScopeValidationContext
                {
                    RequestScopes = tokenValidationInfo.Scopes,
                    HttpContext = context
                };
                if (await ExecuteScopeValidators(scopeValidators, scopeValidationContext))
                {
                    await _next(context);
                }
                else
                {
                    SetForbiddenResponse(context, tokenValidationInfo);
                }

                return true;
            }

            return false;
        }

        private static async Task<bool> ExecuteScopeValidators(IEnumerable<IScopeValidator> scopeValidators,
            ScopeValidationContext scopeValidationContext)
        {
            // Validators are combined with AND and the loop stops at the first failure. An empty
            // sequence would pass, but callers only pass non-empty ones.
            foreach (var scopeValidator in scopeValidators)
            {
                if (!await scopeValidator.ValidateScope(scopeValidationContext))
                {
                    return false;
                }
            }

            return true;
        }

        private static void SetForbiddenResponse(HttpContext context, TokenValidationInfo tokenValidationInfo)
        {
            // The header name comes from the token's protocol type, so different protocols can
            // report insufficient_scope under their own header.
            var protocolInfo = ProtocolInfo.Get(tokenValidationInfo.ProtocolType);
            context.Response.StatusCode = 403;
            context.Response.Headers.Add(protocolInfo.WwwAuthenticateHeader,
                new[] { "Bearer error=\"insufficient_scope\"" });
        }
    }
}
