using System.Xml;
using Aras.Server.Core;
using Aras.Server.Licensing;

namespace Aras.Server.Services
{
    /// <summary>
    /// The product (framework) licence, asked of the licence service: Validate throws its refusal.
    /// The licence service stand-in holds no licence, so it always refuses.
    /// </summary>
    internal class FrameworkLicense : IFrameworkLicense, IFrameworkLicenseInfo
    {
        internal const string FrameworkFeatureName = "Aras.Framework";

        private readonly ILicenseManager _licenseManager;

        public FrameworkLicense(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public void Validate()
        {
            _licenseManager.ConsumeLicense(FrameworkFeatureName);
        }

        /// <summary>
        /// A licensed framework answers the request item with its feature and state "valid"; a
        /// refusal is thrown as it is.
        /// </summary>
        public void GetLicenseInfo(XmlElement requestItem, XmlDocument outDom)
        {
            Validate();
            var result = Soap.MakeBordersImplementation(outDom);
            var item = (XmlElement)result.AppendChild(outDom.ImportNode(requestItem, false));
            XmlItem.SetItemProperty(item, "feature", FrameworkFeatureName);
            XmlItem.SetItemProperty(item, "state", "valid");
        }
    }
}
