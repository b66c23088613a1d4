/*
 * Attribute that marks controllers or actions with the scopes they need and acts as endpoint
 * metadata validators. Because AllowMultiple is true, each attribute is a separate validator, and
 * all of them must pass.
 */
using System;
using System.Threading.Tasks;

namespace Aras.OAuth.TokenValidation.ScopeValidation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class RequiredScopesAttribute : Attribute, IScopeValidator
    {
        public string[] Scopes { get; }

        public RequiredScopesAttribute(params string[] scopes)
        {
            // Rejects an empty scope list at construction, because an empty list would pass any
            // token.
            if (scopes == null || scopes.Length == 0)
            {
                throw new ArgumentException("At least one scope must be provided", nameof(scopes));
            }

            Scopes = scopes;
        }

        public Task<bool> ValidateScope(ScopeValidationContext scopeValidationContext)
        {
            // A new validator is built on every call from the same scope array.
            var requiredScopesValidator = new RequiredScopesValidator(Scopes);

            return requiredScopesValidator.ValidateScope(scopeValidationContext);
        }
    }
}
