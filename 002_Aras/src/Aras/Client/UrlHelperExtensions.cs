using Microsoft.AspNetCore.Mvc;
using System;
using System.Web;

namespace Aras.Client
{
    /// <summary>
    /// Custom IUrlHelper implementation
    /// </summary>
    public static class UrlHelperExtensions
    {
        /// <summary>
        /// Built lazily on first use and then reused for the process lifetime, so a later change to
        /// the configured salt is not picked up.
        /// </summary>
        private static string _salt;

        private static bool UseCachingModule()
        {
            return ClientConfig.GetServerConfig().UseCachingModule;
        }

        public static string FullSaltForCachedContent
        {
            get
            {
                if (_salt == null)
                {
                    var config = ClientConfig.GetServerConfig();
                    // The salt is URL-encoded and framed as X-salt=...-X; a salt of v1 gives
                    // X-salt=v1-X.
                    _salt = "X-salt=" + HttpUtility.UrlEncode(config.SaltForCachedUrls) + "-X";
                }

                return _salt;
            }
        }

        /// <summary>
        /// Generates an absolute URL for the specified relative content path.
        /// </summary>
        /// <param name="url">The <see cref="IUrlHelper"/></param>
        /// <param name="relativeContentPath">The relative content path including a leading <c>~/</c>.</param>
        /// <returns>An absolute URL for the specified relative content path.</returns>
        public static string ContentWithSalt(this IUrlHelper url, string relativeContentPath)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url), nameof(url) + " cannot be a null reference");
            }

            // Only when the caching module is enabled does the salt go into the path, so changing
            // the salt changes every content URL and defeats stale browser caches.
            if (UseCachingModule())
            {
                relativeContentPath = AddSaltToUrl(relativeContentPath, FullSaltForCachedContent);
            }

            string path = url.Content(relativeContentPath);
            return path;
        }

        internal static string AddSaltToUrl(string relativeContentPath, string salt)
        {
            if (relativeContentPath == null)
            {
                throw new InvalidOperationException();
            }

            // Only app-relative paths starting with ~ get the salt; ~/scripts/a.js with salt
            // X-salt=v1-X becomes ~/X-salt=v1-X/scripts/a.js, while absolute or empty paths are
            // returned unchanged.
            if (relativeContentPath.Length > 0 && relativeContentPath[0] == '~')
            {
                relativeContentPath = relativeContentPath.Insert(1, "/" + salt);
            }

            return relativeContentPath;
        }
    }
}
