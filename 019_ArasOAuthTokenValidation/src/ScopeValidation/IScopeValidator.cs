/*
 * A single scope check over the request's token scopes; true lets the request proceed.
 */
using System.Threading.Tasks;

namespace Aras.OAuth.TokenValidation.ScopeValidation
{
    internal interface IScopeValidator
    {
        Task<bool> ValidateScope(ScopeValidationContext scopeValidationContext);
    }
}
