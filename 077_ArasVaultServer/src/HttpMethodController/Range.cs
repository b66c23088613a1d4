/*
 * Holds a byte range as a start offset and length, built from an HTTP Content-Range header for
 * chunked uploads.
 */
using Aras.Net;
using System.Net.Http.Headers;

namespace Aras.Vault.Server.HttpMethodController
{
    internal class Range
    {
        public long Start { get; }
        public long Length { get; }

        public Range(long start, long length)
        {
            Start = start;
            Length = length;
        }

        public static Range? FromContentRangeHeader(ContentRangeHeaderValue contentRangeHeader)
        {
            if (!contentRangeHeader.Length.HasValue) return null;

            if (contentRangeHeader.From.HasValue && contentRangeHeader.To.HasValue)
            {
                var start = contentRangeHeader.From.Value;
                var length = contentRangeHeader.To.Value - contentRangeHeader.From.Value + 1;
                return new Range(start, length);
            }

            if (contentRangeHeader.Length == 0) return new Range(0, 0);

            return null;
        }
    }
}
