using System.Globalization;
using System.Xml;
using Aras.IOM;

namespace Aras.Publishing
{
    /// <summary>
    /// Reads the typesetting engine's license key from the license data stored on a Feature License
    /// item.
    /// </summary>
    public class PrinceLicenseManager : ILicenseManager
    {
        private readonly Innovator _innovator;
        /// <summary>
        /// Initializes a new instance of the <see cref="PrinceLicenseManager"/> class.
        /// </summary>
        /// <param name="innovator">Innovator instance.</param>
        public PrinceLicenseManager(Innovator innovator)
        {
            this._innovator = innovator;
        }

        /// <summary>
        /// Consume feature license
        /// </summary>
        /// <param name="featureName">Feature name for license</param>
        /// <returns>Licence id</returns>
        public string ConsumeLicense(string featureName)
        {
            return _innovator.ConsumeLicense(featureName);
        }

        /// <summary>
        /// Get license data for specified feature
        /// </summary>
        /// <param name="featureName">Feature name for license</param>
        /// <returns>Licence data.</returns>
        public string GetLicenseData(string featureName)
        {
            // Each call consumes a license for the feature before its data is read, so calling
            // this repeatedly consumes repeatedly.
            string licenseId = ConsumeLicense(featureName);
            var licenseFeatureItem = _innovator.newItem("Feature License", "tp_GetPDFConverterLicenseData");
            licenseFeatureItem.setProperty("id", licenseId);
            licenseFeatureItem = licenseFeatureItem.apply();
            // A failed lookup throws, so the conversion stops before any rendering starts.
            if (licenseFeatureItem.isError())
                throw new PrinceLicenseException(string.Format(CultureInfo.InvariantCulture, "Error getting additionalLicenseData: {0}", licenseFeatureItem.getErrorString()));
            string additionalLicenseData = licenseFeatureItem.getProperty("additional_license_data");
            if (string.IsNullOrEmpty(additionalLicenseData))
            {
                return string.Empty;
            }
            // A null resolver stops the license XML from fetching external entities or DTDs while
            // it is parsed.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(additionalLicenseData);
            // Only a key with version attribute '14' is used; if it is absent, or the stored data
            // was empty, the key is empty rather than an error.
            return doc.SelectSingleNode("//data/key[@version='14']")?.InnerText ?? string.Empty;
        }
    }
}
