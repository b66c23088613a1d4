/*
 * Before a characteristic of a file representation type is deleted, it looks the characteristic up
 * by the request item's id and undefines its extended property. This mirrors the definition done
 * after an add.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.FileRepresentations;

namespace Aras.Server.Vault;

/// <summary>
/// onBeforeDelete event for FileRepresentationTypeCharacteristic ItemType.
/// </summary>
internal class FileRepresentationTypeCharacteristicOnBeforeDelete : IInternalMethod
{
    private readonly Innovator _innovator;
    private readonly IFileRepresentationXProperties _fileRepresentationXProperties;

    public FileRepresentationTypeCharacteristicOnBeforeDelete(
        IFileRepresentationXProperties fileRepresentationXProperties,
        IServerConnection serverConnection)
    {
        _fileRepresentationXProperties = fileRepresentationXProperties;
        _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        string characteristicId = _innovator.getItemInDom(inDom).getID();
        // This runs in the before-delete event, so the characteristic still exists when its
        // details are read.
        CharacteristicInfo characteristicInfo = _fileRepresentationXProperties.GetCharacteristicInfo(characteristicId);
        _fileRepresentationXProperties.UndefineXProperty(characteristicInfo);
    }
}
