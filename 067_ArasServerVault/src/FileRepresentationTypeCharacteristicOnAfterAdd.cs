/*
 * After a characteristic is added to a file representation type, it takes the characteristic's id
 * from the request item. It looks up the characteristic's details and defines the matching
 * extended property.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.FileRepresentations;

namespace Aras.Server.Vault;

/// <summary>
/// onAfterAdd event for FileRepresentationTypeCharacteristic ItemType.
/// </summary>
internal class FileRepresentationTypeCharacteristicOnAfterAdd : IInternalMethod
{
    private readonly Innovator _innovator;
    private readonly IFileRepresentationXProperties _fileRepresentationXProperties;

    public FileRepresentationTypeCharacteristicOnAfterAdd(
        IFileRepresentationXProperties fileRepresentationXProperties,
        IServerConnection serverConnection)
    {
        _fileRepresentationXProperties = fileRepresentationXProperties;
        _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        string characteristicId = _innovator.getItemInDom(inDom).getID();
        // This lookup uses the id alone, unlike the item-based overload used in the update
        // handler, so the request's other fields are not read here.
        CharacteristicInfo characteristicInfo = _fileRepresentationXProperties.GetCharacteristicInfo(characteristicId);
        _fileRepresentationXProperties.DefineXProperty(characteristicInfo);
    }
}
