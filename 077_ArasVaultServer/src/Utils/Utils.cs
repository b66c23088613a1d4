using System;
using System.Globalization;
using Aras.Server.Core;
using Veracode.Attributes;

namespace Aras.Vault.Server.Utils
{
    internal static class Utils
    {
        internal const int BufferSizeForFileStreamInternalBuffer = 8192;
        // This is an arbitrary value.
        // The minimum value is defined by the size of the buckets in Amazon S3 and Azure and must be larger than 64 KB
        // On Windows, buffers larger than 80 KB are not sent asynchronously
        internal const int BufferSizeForCopyBetweenStreams = 80 * 1024;

        [FilePathCleanserAttribute]
        internal static string CheckIfIdIsValid(string itemId)
        {
            //Sql3 ids are case insensitive
            GuidModuleInternal.IsIdValid(itemId.ToUpper(CultureInfo.InvariantCulture), true);
            return itemId;
        }

        internal static string GetFileExt(string fileName)
        {
            // Only the part after the last dot counts: "a.tar.GZ" gives "gz", and "readme" gives
            // an empty string.
            var words = fileName.Split('.');
            if (words.Length <= 1)
                return string.Empty;
            else
                return words[words.Length - 1].ToLowerInvariant();
        }
    }
}
