/*
 * Reports whether the Aras.SecureSocial feature is licensed by consuming a license for it. An
 * InnovatorServerException from that call becomes a license-info result carrying the error rather
 * than being thrown.
 */
using Aras.Server.Core;
using Aras.Server.Licensing;

namespace Aras.Server.LORRELIN
{
    internal sealed class LorrelinLicenseManager : ILorrelinLicenseManager
    {
        private const string FeatureName = "Aras.SecureSocial";
        private readonly ILicenseManager _licenseManager;

        public LorrelinLicenseManager(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public LorrelinLicenseInfo GetLicenseInfo()
        {
            try
            {
                var isLicensed = _licenseManager.ConsumeLicense(FeatureName);
                return new LorrelinLicenseInfo(isLicensed);
            }
            catch (InnovatorServerException error)
            {
                return new LorrelinLicenseInfo(error);
            }
        }
    }
}
