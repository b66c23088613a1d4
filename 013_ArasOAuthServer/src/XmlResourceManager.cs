/*
 * Loads UI strings from per-culture XML files under the configured LocalizationDirectory. Culture
 * folders are named "xml" for English and "xml.<culture>" for others, and each holds
 * ui_resources.xml with resource elements that carry key and value attributes.
 * GetSupportedCultures derives cultures from the folder names, and GetLocalizedResources reads one
 * culture's file, falling back to English when that fails. File and folder failures are logged as
 * warnings rather than thrown; only a missing directory setting throws, at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Aras.OAuth.Server
{
    internal class XmlResourceManager : IResourceManager
    {
        private const string DefaultCultureDirectory = "xml";

        private readonly string _localizationDirectory;
        private readonly ILogger _logger;

        public XmlResourceManager(IConfiguration configuration, ILogger<XmlResourceManager> logger)
        {
            // A missing or empty setting fails construction with ArgumentException.
            _localizationDirectory = configuration.GetValue<string>("LocalizationDirectory");
            if (string.IsNullOrEmpty(_localizationDirectory))
            {
                throw new ArgumentException("Localization directory is not defined.");
            }
            _logger = logger;
        }

        public IList<CultureInfo> GetSupportedCultures()
        {
            IList<CultureInfo> result = new List<CultureInfo>();

            try
            {
                DirectoryInfo directory = new DirectoryInfo(this._localizationDirectory);
                // The pattern matches "xml" and "xml.fr", and also any other folder whose name
                // starts with xml.
                var localeDirectories = directory.GetDirectories("xml*");
                foreach (var localeDirectory in localeDirectories)
                {
                    // Splits at the first dot into at most two parts: "xml.pt-BR" gives pt-BR,
                    // while "xml" alone, or a folder such as "xmlold", counts as en.
                    var localeInfo = localeDirectory.Name.Split('.', 2);
                    if (localeInfo.Length == 1)
                    {
                        result.Add(new CultureInfo("en"));
                    }
                    else
                    {
                        result.Add(new CultureInfo(localeInfo[1]));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, e.g. a missing directory or an unknown culture name, logs a warning
                // and returns the cultures gathered so far, possibly none.
                _logger.LogWarning(ex, "Cannot load supported cultures list");
            }


            return result;
        }

        public IList<LocalizedResourceData> GetLocalizedResources(string cultureName)
        {
            List<LocalizedResourceData> result;
            // If the requested culture fails, English is tried. Null is returned when English
            // itself was requested and failed, or when the fallback fails too. Fallback entries
            // carry the culture name en.
            if (!TryGetLocalizedResource(cultureName, out result)
                && cultureName != "en")
            {
                TryGetLocalizedResource("en", out result);
            }

            return result;
        }

        private bool TryGetLocalizedResource(string cultureName, out List<LocalizedResourceData> localizedResourceData)
        {
            localizedResourceData = null;
            try
            {
                // Maps "en" to the xml folder and e.g. "fr-FR" to xml.fr-FR; there is no
                // parent-culture step, so fr-FR never falls back to xml.fr.
                var localeDirectory = cultureName == "en" ? DefaultCultureDirectory : "xml." + cultureName;
                var localizedResource = new System.Xml.XmlDocument();
                localizedResource.Load(
                    Path.Combine(_localizationDirectory, localeDirectory, "ui_resources.xml"));

                var localizedResourceNodes = localizedResource.SelectNodes("ui_resources/resource");
                localizedResourceData = new List<LocalizedResourceData>();
                // Elements with an empty key are skipped, and duplicate keys are all kept in file
                // order.
                foreach (XmlElement localizedResourceNode in localizedResourceNodes)
                {
                    var key = localizedResourceNode.GetAttribute("key");
                    if (!string.IsNullOrEmpty(key))
                    {
                        string value = localizedResourceNode.GetAttribute("value");
                        localizedResourceData.Add(new LocalizedResourceData(cultureName, key, value));
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // A missing file or malformed XML logs a warning and reports false, which sends
                // the caller to the English fallback.
                _logger.LogWarning(ex, "Cannot get localized resources for '{0}' culture", cultureName);
                return false;
            }
        }
    }
}
