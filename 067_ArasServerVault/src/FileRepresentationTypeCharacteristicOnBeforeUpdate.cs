/*
 * Rejects any update to a file representation type characteristic that would change which extended
 * property it points at. The requested state is read from the request item and compared with the
 * characteristic as found by its id. Any other change passes through untouched.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.FileRepresentations;

namespace Aras.Server.Vault;

/// <summary>
/// onBeforeUpdate event for FileRepresentationTypeCharacteristic ItemType.
/// </summary>
internal class FileRepresentationTypeCharacteristicOnBeforeUpdate : IInternalMethod
{
    private readonly Innovator _innovator;
    private readonly IFileRepresentationXProperties _fileRepresentationXProperties;
    private readonly IErrorLookup _errorLookup;

    public FileRepresentationTypeCharacteristicOnBeforeUpdate(
        IFileRepresentationXProperties fileRepresentationXProperties,
        IErrorLookup errorLookup,
        IServerConnection serverConnection)
    {
        _fileRepresentationXProperties = fileRepresentationXProperties;
        _errorLookup = errorLookup;
        _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var item = _innovator.newItem();
        item.dom = inDom;
        item.node = Soap.GetNotNullRequestItem(inDom, _errorLookup);
        // This overload reads the characteristic from the request item, giving the requested
        // values.
        CharacteristicInfo characteristicInfo = _fileRepresentationXProperties.GetCharacteristicInfo(item);

        // Looking up by the same id yields the characteristic as it currently stands, which serves
        // as the baseline for the comparison.
        CharacteristicInfo originalCharacteristicInfo =
            _fileRepresentationXProperties.GetCharacteristicInfo(characteristicInfo.Id);
        if (characteristicInfo.XPropertyId != originalCharacteristicInfo.XPropertyId)
        {
            throw new InnovatorServerException(_errorLookup.Lookup("fr_UpdatingCharacteristicsIsNotSupported"));
        }
    }
}
