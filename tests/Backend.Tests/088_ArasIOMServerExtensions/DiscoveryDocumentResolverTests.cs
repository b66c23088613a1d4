/*
 * Tests OAuth discovery lookup against listeners that serve or refuse the OpenID configuration
 * path. The cacheable resolver and the inner resolver share one dictionary, so a second lookup is
 * answered without a request. The plain resolver tries the URLs in order, skips failing ones and
 * starts with the last working URL on the next call. When every URL fails it throws one
 * AggregateException holding an error per URL.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Aras.IOM.ServerExtensions.Authentication;
using Xunit;

namespace Backend.Tests.ArasIOMServerExtensions
{
    public class DiscoveryDocumentResolverTests
    {
        private const string DiscoveryPath = "/oauth/.well-known/openid-configuration";

        /// <summary>
        /// With status 200 it serves a document whose token endpoint is on the same listener;
        /// otherwise every path gets that status with the body "no".
        /// </summary>
        private static OAuthListener DiscoveryServer(int status) => new OAuthListener((request, body) => request.Url.AbsolutePath == DiscoveryPath && status == 200
            ? (200, "{\"issuer\":\"OAuthServer\",\"token_endpoint\":\"" + request.Url.GetLeftPart(UriPartial.Authority) + "/oauth/connect/token\"}")
            : (status, "no"));

        [Fact]
        public async Task Resolve_ReadsServedDocument_SecondCallServedFromCache()
        {
            using var server = DiscoveryServer(200);
            var cache = new Dictionary<string, object>();
            var resolver = new CacheableDiscoveryDocumentResolver(new DiscoveryDocumentResolver(null, cache), cache);
            // No trailing slash here, while the next test uses one; both reach the same discovery
            // path.
            var urls = new[] { new Uri(server.Url + "oauth") };

            var first = await resolver.ResolveDiscoveryDocumentAsync(urls);
            var second = await resolver.ResolveDiscoveryDocumentAsync(urls);

            Assert.Equal(server.Url + "oauth/connect/token", first.TokenEndpoint);
            Assert.Same(first, second);
            // The second lookup did not reach the server.
            Assert.Equal(1, server.Hits(DiscoveryPath));
        }

        [Fact]
        public async Task Resolve_SkipsFailingUrl_AndTriesLastWorkingUrlFirstNextTime()
        {
            using var bad = DiscoveryServer(500);
            using var good = DiscoveryServer(200);
            var resolver = new DiscoveryDocumentResolver(null, new Dictionary<string, object>());
            var urls = new[] { new Uri(bad.Url + "oauth/"), new Uri(good.Url + "oauth/") };

            var document = await resolver.ResolveDiscoveryDocumentAsync(urls);
            // The second call starts at the URL that worked, so the failing one is not tried
            // again.
            await resolver.ResolveDiscoveryDocumentAsync(urls);

            Assert.Equal(good.Url + "oauth/connect/token", document.TokenEndpoint);
            Assert.Equal(1, bad.Hits(DiscoveryPath));
            Assert.Equal(2, good.Hits(DiscoveryPath));
        }

        [Fact]
        public async Task Resolve_EveryUrlFails_ThrowsOneErrorPerUrl()
        {
            using var missing = DiscoveryServer(404);
            var resolver = new DiscoveryDocumentResolver(null, new Dictionary<string, object>());

            var error = await Assert.ThrowsAsync<AggregateException>(() => resolver.ResolveDiscoveryDocumentAsync(new[] { new Uri(missing.Url + "oauth") }));

            var inner = Assert.IsType<InvalidOperationException>(Assert.Single(error.InnerExceptions));
            Assert.Contains(missing.Url + "oauth", inner.Message);
            // The inner error carries the HTTP status of the failed request.
            Assert.Contains("(404)", inner.InnerException.Message);
        }
    }
}
