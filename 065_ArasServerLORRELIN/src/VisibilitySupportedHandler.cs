/*
 * Decides whether visibility applies to the request's item type. It fetches the DiscussionTemplate
 * whose source_id is that item type and whose class_path is null, selecting only the
 * visibility_supported property.
 */
using Innovator = Aras.IOM.Innovator;
using Item = Aras.IOM.Item;
using IServerConnection = Aras.IOM.IServerConnection;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class VisibilitySupportedHandler : IActionHandler<VisibilitySupported, bool>
    {
        private readonly IServerConnection _serverConnection;

        public VisibilitySupportedHandler(IServerConnection serverConnection)
        {
            _serverConnection = serverConnection;
        }

        public bool Invoke(VisibilitySupported action)
        {
            string itemTypeId = action.RequestItem.GetItemProperty("itemtype");
            Innovator inn = new Innovator(_serverConnection);
            Item itDiscTemplate = inn.newItem("DiscussionTemplate", "get");
            itDiscTemplate.setProperty("source_id", itemTypeId);
            itDiscTemplate.setAttribute("select", "visibility_supported");
            // The where clause restricts the query to templates with no class path, leaving out
            // those tied to a classification.
            itDiscTemplate.setAttribute("where", "discussiontemplate.class_path is null");
            Item resDiscTemplate = itDiscTemplate.apply();
            // Only the exact string "1" counts as supported, and any other value yields false.
            return resDiscTemplate.getProperty("visibility_supported") == "1";
        }
    }
}
