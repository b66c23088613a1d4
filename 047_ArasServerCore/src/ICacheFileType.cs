/*
 * Exposes the cached file type information as one FileTypesInfo object.
 */
namespace Aras.Server.Core
{
    internal interface ICacheFileType
    {
        FileTypesInfo GetFileTypes();
    }
}
