/*
 * Exposes a content type's element types through IContentTypeInfo, looked up by exact id or by
 * case-insensitive name; each lookup returns the first match or null.
 */
using System.Linq;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal class ContentTypeWrapper : IContentTypeInfo
    {
        private readonly ContentTypeInfo _contentTypeInfo;

        public ContentTypeWrapper(ContentTypeInfo contentTypeInfo)
        {
            _contentTypeInfo = contentTypeInfo;
        }
        public ContentElementType GetContentElementTypeById(string id)
        {
            // The id comparison is ordinal and case-sensitive, unlike the name lookup below.
            return _contentTypeInfo.ContentElementTypes.FirstOrDefault(x => x.Id == id);
        }

        public ContentElementType GetContentElementTypeByName(string typeName)
        {
            return _contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, typeName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
