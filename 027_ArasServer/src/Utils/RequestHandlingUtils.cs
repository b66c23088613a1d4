using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Aras.Server.Utils
{
    internal static class RequestHandlingUtils
    {
        /// <summary>The request body as UTF-8 text; a buffered body is read from its start and left there.</summary>
        internal static async Task<string> ReadBodyAsUtf8String(this HttpRequest request)
        {
            if (request.Body.CanSeek)
            {
                request.Body.Position = 0;
            }

            using var reader = new StreamReader(request.Body, Encoding.UTF8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);
            var body = await reader.ReadToEndAsync();
            if (request.Body.CanSeek)
            {
                request.Body.Position = 0;
            }

            return body;
        }

        /// <summary>One entry a key; the values of a repeated key are joined with the separator.</summary>
        internal static NameValueCollection ToNameValueCollection(this IEnumerable<KeyValuePair<string, StringValues>> values, string separator)
        {
            var collection = new NameValueCollection();
            foreach (var pair in values)
            {
                collection.Add(pair.Key, string.Join(separator, pair.Value.ToArray()));
            }

            return collection;
        }
    }
}
