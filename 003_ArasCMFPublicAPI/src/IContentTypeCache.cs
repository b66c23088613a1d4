/*
 * Cache lookups: content type info by element type name or by type name, and property info by
 * source id and property id.
 */
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal interface IContentTypeCache
    {
        ContentTypeInfo GetContentTypeInfo(string elementTypeName);
        ContentTypeInfo GetContentTypeInfoByType(string typeName);
        PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId);
    }
}
