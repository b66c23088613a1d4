/*
 * Exposes license management as a SOAP service by delegating each operation to the injected
 * license manager. Both helpers translate InnovatorServerException into InvalidOperationException
 * with the type name as the message; other exceptions pass through unchanged. All work runs
 * synchronously, and results are wrapped in completed tasks.
 */
using Aras.Server.Core;
using Aras.Server.Filters;
using Aras.Server.Licensing;
using System;
using System.Threading.Tasks;

namespace Aras.Server.WebServices
{
    [AuthorizationFilter]
    [DatabaseResourceFilter(AllowExceptions = true)]
    [AuthenticationFilter(Order = 1)]
    [ValidateUserActionFilter(Order = 2)]
    internal class LicensingWebService : ILicensingWebService
    {
        private readonly ILicenseManager _licenseManager;

        public LicensingWebService(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public Task<string> ConsumeLicense(string featureName)
        {
            var result = ProcessRequestAndGetResult(licenseManager => licenseManager.ConsumeLicense(featureName));

            return Task.FromResult(result);
        }

        public Task<string> GetServerInfo()
        {
            var result = ProcessRequestAndGetResult(licenseManager => licenseManager.GetServerInfo());

            return Task.FromResult(result);
        }

        public Task<string> GetFeatureTree()
        {
            var result = ProcessRequestAndGetResult(licenseManager => licenseManager.GetFeatureTree());

            return Task.FromResult(result);
        }

        public Task UpdateFeatureTree(string encryptedFeatureTree)
        {
            ProcessRequest(licenseManager => licenseManager.UpdateFeatureTree(encryptedFeatureTree));

            return Task.CompletedTask;
        }

        public Task ImportFeatureLicense(string encryptedFeatureLicense)
        {
            ProcessRequest(licenseManager => licenseManager.ImportFeatureLicense(encryptedFeatureLicense));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the handler against the shared license manager and returns its result. Only
        /// InnovatorServerException is wrapped, with the original kept as the inner exception.
        /// </summary>
        private T ProcessRequestAndGetResult<T>(Func<ILicenseManager, T> operationHandler)
        {
            try
            {
                return operationHandler.Invoke(_licenseManager);
            }
            catch (InnovatorServerException e)
            {
                throw new InvalidOperationException(e.GetType().FullName, e);
            }
        }

        /// <summary>
        /// Same as ProcessRequestAndGetResult, but for operations that return nothing, such as
        /// updating the feature tree or importing a feature license.
        /// </summary>
        private void ProcessRequest(Action<ILicenseManager> operationHandler)
        {
            try
            {
                operationHandler.Invoke(_licenseManager);
            }
            catch (InnovatorServerException e)
            {
                throw new InvalidOperationException(e.GetType().FullName, e);
            }
        }
    }
}
