/*
 * Handles adding a file representation. A user outside every file representation identity must
 * pass an add-permission check on the request item before the base add runs. The add's result is
 * then copied into the caller's output document.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.FileRepresentations;

namespace Aras.Server.Vault;

/// <summary>
/// onAdd event for FileRepresentation ItemType.
/// </summary>
internal class FileRepresentationOnAdd : IInternalMethod
{
    private readonly Innovator _innovator;
    private readonly IFileRepresentationPermissions _fileRepresentationPermissions;

    public FileRepresentationOnAdd(IFileRepresentationPermissions fileRepresentationPermissions, IServerConnection serverConnection)
    {
        _fileRepresentationPermissions = fileRepresentationPermissions;
        _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        OnAddEventArgs onAddEventArg = (OnAddEventArgs)eventData;
        // Membership in any file representation identity skips the per-item permission check
        // entirely.
        bool isUserMemberOfAnyFileRepresentationIdentity = _fileRepresentationPermissions.IsUserMemberOfAnyFileRepresentationIdentity();
        if (!isUserMemberOfAnyFileRepresentationIdentity)
        {
            Item item = _innovator.getItemInDom(inDom);
            _fileRepresentationPermissions.CheckCanAddPermission(item);
        }
        onAddEventArg.BaseAddItem(addMode: true);
        // The base add writes into the event arguments' own document, so its XML is loaded into
        // outDom, replacing what outDom held.
        outDom.LoadXml(onAddEventArg.OutDom.OuterXml);
    }
}
