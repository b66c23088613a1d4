/*
 * Exposes conflict detection as a SOAP service. The request's configuration element is loaded as
 * AML into a new item through an Innovator bound to the server connection, and a CheckForConflicts
 * action carrying that item and the rules is sent to the action processor. Its result list is
 * returned as an already completed task, and any failure is rethrown as InvalidOperationException
 * whose message is the original exception's type name.
 */
using Aras.IOM;
using Aras.IOME.ConflictDetection;
using Aras.Mediator;
using Aras.Server.ConflictDetection;
using Aras.Server.Filters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Aras.Server.WebServices
{
    [AuthorizationFilter]
    [DatabaseResourceFilter(AllowExceptions = true)]
    [AuthenticationFilter(Order = 1)]
    [ValidateUserActionFilter(Order = 2)]
    [NormalizeAndRethrowException]
    internal class ConflictDetectionWebService : IConflictDetectionWebService
    {
        private readonly IServerConnection _serverConnection;
        private readonly IActionProcessor _actionProcessor;

        public ConflictDetectionWebService(IServerConnection serverConnection, IActionProcessor processor)
        {
            _serverConnection = serverConnection;
            _actionProcessor = processor;
        }

        public Task<IList<ConflictDetectionResult>> CheckForConflicts(ConflictDetectionWebServiceRequest conflictDetectionRules)
        {
            // Only the configuration element is checked; the rules list may be null here and is
            // passed on as is.
            if (conflictDetectionRules.configurationElement == null)
            {
                throw new ArgumentNullException(nameof(conflictDetectionRules));
            }
            try
            {
                var innovator = new Innovator(_serverConnection);
                var configElement = innovator.newItem();
                configElement.loadAML(conflictDetectionRules.configurationElement.OuterXml);

                var conflictDetectionResults = _actionProcessor.Process(new CheckForConflicts(configElement, conflictDetectionRules.rules));

                return Task.FromResult(conflictDetectionResults);
            }
            catch (Exception e)
            {
                // The message carries only the full type name of the original exception, and the
                // original is kept as the inner exception.
                throw new InvalidOperationException(e.GetType().FullName, e);
            }
        }
    }

    /// <summary>
    /// The property names are in lower case to match the element names configurationElement and
    /// rules that the message inspector copies into the request body.
    /// </summary>
    public class ConflictDetectionWebServiceRequest
    {
        public XmlElement configurationElement
        {
            get; set;
        }
        public List<ServiceConflictDetectionRule> rules
        {
            get; set;
        }
    }
}
