/*
 * Handles a CreateConversionTask action by reading the request item from its XML and taking its
 * idlist attribute. It passes both, with the whole document, to a ProcessAllRequests action. That
 * processing runs while the conversion manager and file administrator identities are granted, and
 * both grants are disposed in reverse order on leaving the using blocks.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Conversion.Abstractions.Internal.Activities.TaskCreation;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities
{
    internal sealed class CreateConversionTaskHandler : IActionHandler<CreateConversionTask>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ISecurityPermissions _secPermissions;
        private readonly IActionProcessor _actionProcessor;

        public CreateConversionTaskHandler(
            IErrorLookup errorLookup,
            ISecurityPermissions secPermissions,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _secPermissions = secPermissions;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateConversionTask action)
        {
            XmlDocument param = action.InDom;
            XmlElement itemNode = Soap.GetNotNullRequestItem(param, _errorLookup);
            // GetAttribute returns an empty string rather than null when idlist is absent, so the
            // downstream action always receives a string.
            string idListArg = itemNode.GetAttribute("idlist");

            using (_secPermissions.GrantIdentity(SysIdentities.ConversionManager))
            using (_secPermissions.GrantIdentity(SysIdentities.FileAdministrators))
            {
                _actionProcessor.Process(
                    new ProcessAllRequests(idListArg, itemNode, param));
            }
        }
    }
}
