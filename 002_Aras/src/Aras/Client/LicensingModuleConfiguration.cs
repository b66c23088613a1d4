/*
 * Holds the licensing service settings (action namespace, service name and service URL) taken from
 * attributes of an optional XML element. Each setting has a built-in default used when the element
 * or the attribute is missing. The properties return the stored strings unchanged, because
 * Convert.ToString of a string returns the same string.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Aras.Client
{
    public class LicensingModuleConfiguration
    {
        private readonly string _actionNamespace;
        private readonly string _serviceName;
        private readonly string _serviceUrl;

        public LicensingModuleConfiguration(XmlNode node)
        {
            // An attribute that is present but empty keeps the empty string; the default applies
            // only when the value is null.
            _actionNamespace = node?.Attributes?["actionNamespace"]?.Value ?? "http://vendor.example/";
            _serviceName = node?.Attributes?["serviceName"]?.Value ?? "IFeatureLicenseService";
            _serviceUrl = node?.Attributes?["serviceUrl"]?.Value
                          ?? "https://www.vendor.example/productservices/FeatureLicenseService/FeatureLicenseService.svc";
        }

        public string ActionNamespace
        {
            get
            {
                return Convert.ToString(_actionNamespace,
                    CultureInfo.InvariantCulture);
            }
        }

        public string ServiceName
        {
            get
            {
                return Convert.ToString(_serviceName,
                    CultureInfo.InvariantCulture);
            }
        }

        public string ServiceUrl
        {
            get
            {
                return Convert.ToString(_serviceUrl,
                    CultureInfo.InvariantCulture);
            }
        }
    }
}
