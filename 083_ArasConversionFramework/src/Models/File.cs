/*
 * Wraps a file item and reads its file type.
 */
using Aras.ConversionFramework.Models.DAL;

namespace Aras.ConversionFramework.Models
{
    class File : ItemContext
    {
        internal string FileType { get => Item.getProperty("file_type", string.Empty); }
    }
}
