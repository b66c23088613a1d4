/*
 * Passes only when the token carries every listed scope; any scopes beyond those are allowed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Aras.OAuth.TokenValidation.ScopeValidation
{
    internal sealed class RequiredScopesValidator : IScopeValidator
    {
        private readonly string[] _scopes;

        public RequiredScopesValidator(params string[] scopes)
        {
            if (scopes == null || scopes.Length == 0)
            {
                throw new ArgumentException("At least one scope must be provided", nameof(scopes));
            }

            _scopes = scopes;
        }

        public Task<bool> ValidateScope(ScopeValidationContext scopeValidationContext)
        {
            // Example: required scopes "a" and "b" against token scopes "a" and "c" fails on "b".
            // Membership is tested with Contains on the request's scope sequence.
            return Task.FromResult(_scopes.All((requiredScope) => scopeValidationContext.RequestScopes.Contains(requiredScope)));
        }
    }
}
