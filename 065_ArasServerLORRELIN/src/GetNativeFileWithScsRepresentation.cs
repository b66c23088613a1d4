/*
 * Builds a file request for the item's native_file and attaches a representation request for the
 * type named "SCS Representation" with files of kind scs. It then applies the request. It returns
 * null when there is no native file or nothing comes back, and throws on server errors. A
 * successful result is marked with file_selector_has_frep set to "1".
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.FileRepresentations;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <param name="Item">Requested item.</param>
internal sealed record GetNativeFileWithScsRepresentation
(
    Item Item
): IAction<Item>;

internal sealed class GetNativeFileWithScsRepresentationHandler: IActionHandler<GetNativeFileWithScsRepresentation, Item>
{
    private readonly Innovator _innovator;
    private readonly IFileRepresentation _fileRepresentation;

    public GetNativeFileWithScsRepresentationHandler
    (
         IServerConnection serverConnection,
         IFileRepresentation fileRepresentation
    )
    {
        _innovator = new Innovator(serverConnection);
        _fileRepresentation = fileRepresentation;
    }

    public Item Invoke(GetNativeFileWithScsRepresentation action)
    {
        var fileId = action.Item.getProperty("native_file");
        // A null or empty native_file means there is nothing to request, so null is returned and
        // the caller can fall back to another file.
        if (string.IsNullOrEmpty(fileId))
        {
            return null;
        }

        var fileRequest = FileRepresentationUtils.CreateFileRequest(_innovator, fileId);

        var fileRequestOptions = new FileRepresentationRequestOptions();
        fileRequestOptions.RepresentationTypeProperties
            .Add("name", "SCS Representation");
        fileRequestOptions.RepresentationFileProperties
            .Add("kind", "scs");

        var fileRepresentationItem = _fileRepresentation.GetFileRepresentationRequest(fileRequestOptions);
        fileRequest.addRelationship(fileRepresentationItem);
        fileRequest = fileRequest.apply();
        // Empty is tested before error, so a request that finds nothing returns null instead of
        // throwing.
        if (fileRequest.isEmpty())
        {
            return null;
        }

        if (fileRequest.isError())
        {
            throw new InnovatorServerException(fileRequest.dom);
        }

        fileRequest.setAttribute("file_selector_has_frep", "1");

        return fileRequest;
    }
}
