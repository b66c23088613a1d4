/*
 * Caches successful authentication results in memory, keyed by the raw bearer token, so that a
 * repeated token skips full validation. Each entry gets an absolute expiry: the earlier of the
 * configured cache duration and the token's exp claim plus clock skew. A cached result therefore
 * never outlives the time the token would still be accepted.
 */
using System;
using System.Linq;
using System.Security.Claims;

using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.OAuth.TokenValidation
{
    internal class AuthenticateResultCache : IAuthenticateResultCache
    {
        private readonly IMemoryCache _cache;
        private readonly TimeSpan _cacheDuration;
        private readonly TimeSpan _clockSkew;
        private readonly ISystemClock _systemClock;

        internal AuthenticateResultCache(TimeSpan cacheDuration, TimeSpan clockSkew, IMemoryCache cache, ISystemClock systemClock)
        {
            _cacheDuration = cacheDuration;
            _clockSkew = clockSkew;
            _cache = cache;
            _systemClock = systemClock;
        }

        public void Add(string token, AuthenticateResult result)
        {
            DateTimeOffset expirationDate = _systemClock.UtcNow.Add(_cacheDuration);

            // With a null result, expClaim stays null and only the configured duration applies.
            Claim? expClaim = result?.Principal!.Claims.FirstOrDefault(c => c.Type == "exp");
            if (expClaim is not null && long.TryParse(expClaim.Value, out long tokenExpirationUnixTimestamp))
            {
                DateTimeOffset tokenExpirationDate = DateTimeOffset.FromUnixTimeSeconds(tokenExpirationUnixTimestamp);
                // Example: now is T, cache duration is 10 minutes, exp is T+3 minutes and skew is
                // 1 minute, so the entry expires at T+4 minutes. If the exp claim is absent or not
                // an integer, T+10 minutes stands.
                expirationDate = Min(expirationDate, tokenExpirationDate + _clockSkew);
            }

            _cache.Set(token, result, expirationDate);
        }

        public AuthenticateResult? Get(string token)
        {
            return _cache.Get<AuthenticateResult>(token);
        }

        private static DateTimeOffset Min(DateTimeOffset value1, DateTimeOffset value2)
        {
            return value1 <= value2 ? value1 : value2;
        }
    }
}
