/*
 * Turns an upload request for one chunk of a file into a FileUploadInfoViewModel, or returns false
 * when the query string or headers are missing or cannot be parsed. Bind checks the fileId query
 * value, then the Content-Disposition file name, then Content-Range (once through RangeBinder and
 * once here for the total length). Only then does it read the whole body and, if either checksum
 * header is present, verify it before building the model. Header problems give false, while a bad
 * or mismatched checksum throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using Aras.Cryptography;
using Aras.Vault.Server.Exceptions;
using Aras.Vault.Server.HttpMethodController;
using Aras.Vault.Server.Utils;
using Microsoft.AspNetCore.Http;

namespace Aras.Vault.Server.ModelBinding
{
    internal static class FileUploadInfoViewModelBinder
    {
        /// <summary>
        /// Buffers the whole request body in memory, so the chunk size bounds the memory each
        /// request uses.
        /// </summary>
        private static byte[] GetRequestContentBytes(HttpRequest request)
        {
            byte[] data = null;
            using (var memoryStream = new MemoryStream())
            {
                request.Body.CopyTo(memoryStream);
                data = memoryStream.ToArray();
            }
            return data;
        }

        /// <summary>
        /// Only the one type name, matched case-sensitively, is accepted; any other type, including
        /// null or empty, throws NotSupportedException. The checksum must be plain decimal digits,
        /// because NumberStyles.None rejects signs and whitespace: "42" parses, but " 42" throws.
        /// Its 4 bytes from BitConverter must equal the computed hash bytes exactly.
        /// </summary>
        private static bool ValidateHashEqualityByType(string type, string checksum, byte[] data)
        {
            if ((!string.IsNullOrEmpty(type)) && type.Equals("xxHashAsUInt32AsDecimalString", StringComparison.Ordinal))
            {
                if (!uint.TryParse(checksum, NumberStyles.None, CultureInfo.InvariantCulture, out var n))
                {
                    throw new ModelBindingException("Parsing error, checksum is not valid string representation of UInt32");
                }
                var expected = BitConverter.GetBytes(n);
                IHashAlgorithmProvider provider = new HashAlgorithmProvider();
                var xxhash32 = provider.CreateXxHash32Algorithm();
                var actual = xxhash32.ComputeHash(data);
                var result = expected.SequenceEqual(actual);
                return result;
            }
            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Checksum Type '{0}' is not supported", type));
        }

        public static bool Bind(HttpRequest request, out FileUploadInfoViewModel fileUploadInfoViewModel)
        {
            fileUploadInfoViewModel = null;

            var fileId = (string)request.Query["fileId"];
            if (string.IsNullOrEmpty(fileId))
            {
                return false;
            }

            // Parse header:
            // Content-Disposition: attachment;filename=00000000000000000000000000000001.jpeg
            var contentDisposition = (string)request.Headers["Content-Disposition"];
            if (!ContentDispositionHeaderValue.TryParse(contentDisposition, out var cd))
            {
                return false;
            }

            // The filename* value is used when present, and plain filename otherwise; RemoveQuotes
            // runs before the emptiness check, so an empty result fails binding.
            var cdFileName = cd.FileNameStar ?? cd.FileName;
            cdFileName = cdFileName.RemoveQuotes();
            if (string.IsNullOrEmpty(cdFileName))
            {
                return false;
            }


            // RangeBinder parses Content-Range on its own; the header is parsed again below only
            // to read the total length.
            if (!RangeBinder.Bind(request, out var range))
            {
                return false;
            }

            // Parse header:
            // Content-Range: bytes 0-9/100
            var contentRange = (string)request.Headers["Content-Range"];
            if (!ContentRangeHeaderValue.TryParse(contentRange, out var cr))
            {
                return false;
            }

            if (!cr.Length.HasValue)
            {
                return false;
            }

            {
                // Aras-Content-Range-Checksum-Type and Aras-Content-Range-Checksum Headers are Optional
                var checksum = (string)request.Headers["Aras-Content-Range-Checksum"];
                var checksumType = (string)request.Headers["Aras-Content-Range-Checksum-Type"];

                // The body is read only after every header check has passed, and before the
                // checksum check, because the hash needs the bytes.
                var data = GetRequestContentBytes(request);

                // Either header alone triggers validation: a checksum without a type throws
                // NotSupportedException, and a valid type without a checksum fails parsing and
                // throws ModelBindingException.
                if (!string.IsNullOrEmpty(checksum) || !string.IsNullOrEmpty(checksumType))
                {
                    if (!ValidateHashEqualityByType(checksumType, checksum, data))
                    {
                        throw new ModelBindingException("File chunk checksum mismatch");
                    }
                }

                fileUploadInfoViewModel = new FileUploadInfoViewModel
                {
                    FileId = fileId,
                    FileName = cdFileName,
                    Range = range,
                    TotalLength = cr.Length.Value,
                    Data = data
                };
                return true;
            }
        }
    }
}
