/*
 * Contract for storing and looking up authentication results by raw token string. Get returns null
 * when the cache has no entry.
 */
using Microsoft.AspNetCore.Authentication;

namespace Aras.OAuth.TokenValidation
{
    internal interface IAuthenticateResultCache
    {
        void Add(string token, AuthenticateResult result);
        AuthenticateResult? Get(string token);
    }
}
