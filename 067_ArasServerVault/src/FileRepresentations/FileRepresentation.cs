using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.FileRepresentations;

/// <summary>
/// The file representations of a File: each is an fr_Representation relationship of the File, of one
/// fr_RepresentationType (its representation_type), whose files are its fr_RepresentationFile
/// relationships.
/// </summary>
internal sealed class FileRepresentation : IFileRepresentation
{
    private readonly Innovator _innovator;
    private readonly IErrorLookup _errorLookup;

    public FileRepresentation(IServerConnection serverConnection, IErrorLookup errorLookup)
    {
        _innovator = new Innovator(serverConnection);
        _errorLookup = errorLookup;
    }

    public FileRepresentationInfo GetFileRepresentationInfo(Item item)
    {
        return new FileRepresentationInfo { RepresentationTypeId = item.getProperty("representation_type") };
    }

    /// <summary>A representation without its type is not valid.</summary>
    public void ValidateRepresentation(FileRepresentationInfo fileRepresentationInfo)
    {
        if (string.IsNullOrEmpty(fileRepresentationInfo.RepresentationTypeId))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("RequiredPropertyMissing", "representation_type", "fr_Representation"));
        }
    }

    /// <summary>
    /// The get of the representations with the options' properties, of a type with the type's
    /// properties, with their files that have the file properties; one that is no criterion is
    /// marked isCriteria="0".
    /// </summary>
    public Item GetFileRepresentationRequest(FileRepresentationRequestOptions options)
    {
        Item representation = _innovator.newItem("fr_Representation", "get");
        if (!options.IsCriteriaRepresentation)
        {
            representation.setAttribute("isCriteria", "0");
        }

        foreach (var property in options.RepresentationProperties)
        {
            representation.setProperty(property.Key, property.Value);
        }

        Item type = _innovator.newItem("fr_RepresentationType", "get");
        foreach (var property in options.RepresentationTypeProperties)
        {
            type.setProperty(property.Key, property.Value);
        }

        representation.setPropertyItem("representation_type", type);
        Item file = _innovator.newItem("fr_RepresentationFile", "get");
        foreach (var property in options.RepresentationFileProperties)
        {
            file.setProperty(property.Key, property.Value);
        }

        representation.addRelationship(file);
        return representation;
    }
}
