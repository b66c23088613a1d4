/*
 * An immutable record pairing a file extension with a file type id and a MIME type, all fixed at
 * construction.
 */
using Aras.Cryptography;
using System.Security;

namespace Aras.Vault.Server
{
    internal class ContentTypeInfo
    {
        internal string Extension { get;}
        internal string FileTypeId { get;}
        internal string MimeType { get;}

        internal ContentTypeInfo(string extension, string fileTypeId, string mimeType)
        {
            Extension = extension;
            FileTypeId = fileTypeId;
            MimeType = mimeType;
        }
    }
}
