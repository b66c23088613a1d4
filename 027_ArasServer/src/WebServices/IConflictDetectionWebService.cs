/*
 * Exposes conflict detection as an asynchronous WCF operation that takes a request of rules and
 * returns a list of results.
 */
using Aras.IOME.ConflictDetection;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Aras.Server.WebServices
{
    [ServiceContract(Namespace = "http://www.plm-vendor.example/")]
    public interface IConflictDetectionWebService
    {
        /// <summary>
        /// The explicit Action fixes the operation's SOAP action URI under the contract namespace.
        /// </summary>
        [OperationContract(Action = "http://www.plm-vendor.example/CheckForConflicts")]
        Task<IList<ConflictDetectionResult>> CheckForConflicts(ConflictDetectionWebServiceRequest conflictDetectionRules);
    }
}
