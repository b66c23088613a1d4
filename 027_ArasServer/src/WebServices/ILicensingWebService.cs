/*
 * WCF licensing contract, with all operations asynchronous: consuming a feature license, reading
 * server info and the feature tree, and importing an encrypted feature tree or feature license.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Aras.Server.WebServices
{
    [ServiceContract]
    internal interface ILicensingWebService
    {
        [OperationContract]
        Task<string> ConsumeLicense(string featureName);

        [OperationContract]
        Task<string> GetServerInfo();

        [OperationContract]
        Task<string> GetFeatureTree();

        [OperationContract]
        Task UpdateFeatureTree(string encryptedFeatureTree);

        [OperationContract]
        Task ImportFeatureLicense(string encryptedFeatureLicense);
    }
}
