/*
 * Runs before a file representation is added. It wraps the request in an item, then reads and
 * validates its representation data. It then uses the cached representation type to filter the
 * item's extended properties. Nothing is written to outDom.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.FileRepresentations;

namespace Aras.Server.Vault;

/// <summary>
/// onBeforeAdd event for FileRepresentation ItemType.
/// </summary>
internal class FileRepresentationOnBeforeAdd : IInternalMethod
{
    private readonly Innovator _innovator;
    private readonly ICacheFileRepresentations _cacheFileRepresentations;
    private readonly IFileRepresentation _fileRepresentation;
    private readonly IFileRepresentationXProperties _fileRepresentationXProperties;
    private readonly IErrorLookup _errorLookup;

    public FileRepresentationOnBeforeAdd(
        ICacheFileRepresentations cacheFileRepresentations,
        IFileRepresentation fileRepresentation,
        IFileRepresentationXProperties fileRepresentationXProperties,
        IErrorLookup errorLookup,
        IServerConnection serverConnection)
    {
        _cacheFileRepresentations = cacheFileRepresentations;
        _fileRepresentation = fileRepresentation;
        _fileRepresentationXProperties = fileRepresentationXProperties;
        _errorLookup = errorLookup;

        _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var item = _innovator.newItem();
        // Binding the item to inDom and its request node, rather than copying them, means the
        // helpers below read and act on the live request.
        item.dom = inDom;
        item.node = Soap.GetNotNullRequestItem(inDom, _errorLookup);
        FileRepresentationInfo fileRepresentationInfo = _fileRepresentation.GetFileRepresentationInfo(item);
        _fileRepresentation.ValidateRepresentation(fileRepresentationInfo);

        // The type lookup comes after validation, so RepresentationTypeId is taken only from a
        // representation that passed ValidateRepresentation.
        FileRepresentationTypeInfo fileRepresentationTypeInfo = _cacheFileRepresentations.GetFileRepresentationTypeInfo(fileRepresentationInfo.RepresentationTypeId);
        _fileRepresentationXProperties.FilterXProperties(item, fileRepresentationTypeInfo);
    }
}
