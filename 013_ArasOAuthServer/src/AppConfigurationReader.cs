/*
 * Builds an AppConfiguration from appSettings of the config file given at construction. Every
 * setting except the server URL is copied as the string returned, and a missing setting passes
 * through unchanged.
 */
using System;
using Aras.Net;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// Reads <see cref="AppConfiguration"/> from the appSettings of one config file.
    /// </summary>
    internal class AppConfigurationReader : IAppConfigurationReader
    {
        private readonly ConfigurationManagerWrapper _config;

        internal AppConfigurationReader(string configPath)
        {
            // One wrapper is created per reader and reused on every call.
            _config = new ConfigurationManagerWrapper(configPath);
        }

        public AppConfiguration GetAppConfiguration()
        {
            var innovatorServerUrl = _config.GetAppSetting(Constants.AppSettings.InnovatorServerUrl);
            return new AppConfiguration
            {
                AuthenticationAdmin = _config.GetAppSetting(Constants.AppSettings.AuthenticationAdmin),
                InnovatorServerUrl = string.IsNullOrEmpty(innovatorServerUrl) ? null : new Uri(innovatorServerUrl),
                ProductName = _config.GetAppSetting(Constants.AppSettings.ProductName),
                LocalAuthenticationDisplayName = _config.GetAppSetting(Constants.AppSettings.LocalAuthenticationDisplayName),
                LogoUrl = _config.GetAppSetting(Constants.AppSettings.LogoUrl),
                BackgroundImageUrl = _config.GetAppSetting(Constants.AppSettings.BackgroundImageUrl),
            };
        }
    }
}
