using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.FileRepresentations;

/// <summary>The file representation types, read through the server's item get when asked for.</summary>
internal sealed class CacheFileRepresentations : ICacheFileRepresentations
{
    private readonly Innovator _innovator;

    public CacheFileRepresentations(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }

    /// <summary>Throws the get's fault when no representation type has that id.</summary>
    public FileRepresentationTypeInfo GetFileRepresentationTypeInfo(string representationTypeId)
    {
        Item type = _innovator.newItem("fr_RepresentationType", "get");
        type.setID(representationTypeId);
        type.setAttribute("select", "id");
        type = type.apply();
        if (type.isError())
        {
            throw new InnovatorServerException(type.dom);
        }

        return new FileRepresentationTypeInfo { Id = type.getID() };
    }
}
