/*
 * Builds a Result item listing the identities offered for visibility on the request item and
 * appends it under the output document's Result node. A VisibilitySupported check sets the
 * disabled flag. Only when visibility is supported are the World, default, creator, owner and
 * manager identities added as relationships, each fetched through its own action. Default, owner
 * and manager may come back null and are then skipped; World and creator are added without a null
 * check.
 */
using System.Xml;
using Innovator = Aras.IOM.Innovator;
using Item = Aras.IOM.Item;
using IServerConnection = Aras.IOM.IServerConnection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetPredefinedIdentityListHandler : IActionHandler<GetPredefinedIdentityListAction>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly IActionProcessor _actionProcessor;

        public GetPredefinedIdentityListHandler(
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetPredefinedIdentityListAction action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;
            // outDom must already contain a Result element, because the final AppendChild is made
            // on this node.
            var mNodResult = outDom.SelectSingleNode("//Result");
            var mElmRequestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            var mElmResult = (XmlElement)mNodResult;
            var inn = new Innovator(_serverConnection);
            var mItmResult = inn.newItem("Result");

            bool visibilitySupported = _actionProcessor.Process(new VisibilitySupported(mElmRequestItem));

            // disabled is "0" when visibility is supported and "1" otherwise. It is set even when
            // no identities are added.
            mItmResult.setProperty("disabled", visibilitySupported ? "0" : "1");

            if (visibilitySupported)
            {
                // World is requested with a null role, so GetIdentity sets no visibility_role on
                // it.
                var mItmWorldId = _actionProcessor.Process(new GetIdentity(SysIdentities.World, null));
                mItmResult.addRelationship(mItmWorldId);

                // The default lookup takes the whole input document and reads the request item
                // from it again.
                var mItmDefaultId = _actionProcessor.Process(new GetDefaultIdentity(inDom));
                if (mItmDefaultId != null)
                {
                    mItmResult.addRelationship(mItmDefaultId);
                }

                var mItmCreatorId = _actionProcessor.Process(new GetCreatorIdentity(mElmRequestItem));
                mItmResult.addRelationship(mItmCreatorId);

                var mItmOwnerId = _actionProcessor.Process(new GetOwnerIdentity(mElmRequestItem));
                if (mItmOwnerId != null)
                {
                    mItmResult.addRelationship(mItmOwnerId);
                }

                var mItmManagerId = _actionProcessor.Process(new GetManagerIdentity(mElmRequestItem));
                if (mItmManagerId != null)
                {
                    mItmResult.addRelationship(mItmManagerId);
                }
            }

            // The Item element is taken from the Result item's own document and imported into
            // outDom, because a node from another XmlDocument cannot be appended directly.
            var mElmItem = Soap.GetNotNullRequestItem(mItmResult.dom, _errorLookup);
            var mEldItemToAppend = (XmlNode)outDom.ImportNode(mElmItem, true);
            mElmResult.AppendChild(mEldItemToAppend);
        }
    }
}
