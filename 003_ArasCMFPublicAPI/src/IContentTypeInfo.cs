/*
 * Finds a content element type within a content type, by name or by id.
 */
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal interface IContentTypeInfo
    {
        ContentElementType GetContentElementTypeByName(string typeName);
        ContentElementType GetContentElementTypeById(string id);
    }
}
