/*
 * Writes a stored vault file to an HTTP response and honours the request's Range header.
 * FillRequest parses the ranges into inclusive byte pairs and, for two or more ranges, also
 * prepares the multipart part headers. From these it sets status, content type, disposition,
 * Content-Range, Content-Length and caching headers, and on GET it streams the body through
 * FillContentBody. The helpers share the same range and header lists, so GetContentLength has to
 * count exactly the bytes FillContentBody writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Aras.Veracode;
using Aras.Vault.Server.Exceptions;
using Aras.Vault.Server.Plugins.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Aras.Vault.Server;

internal static class HttpFileSender
{
    /// <summary>
    /// Multipart boundary, placed both in the Content-Type header and in every part delimiter of
    /// the body.
    /// </summary>
    private const string BoundaryStringValue = "06640C40D91847DAA4BD0A7F5E2D395E";
    private const string HeaderContentRangeSatisfailableFormat = "bytes {0}-{1}/{2}";
    private const string HeaderContentTypeDefaultValue = "application/octet-stream";
    private const string HeaderContentDispositionAttachment = "contentDispositionAttachment";

    /// <summary>
    /// Key under which PreAuthenticationMiddleware stores in HttpContext.Items whether the request
    /// carried a standard Authorization header; FillContentBody reads it.
    /// </summary>
    public const string IsClientRequestStandardAuthorizedKey = "IsClientRequestStandardAuthorized";

    internal static async Task<HttpStatusCode> FillRequest(IHttpRequest request, HttpResponse response, int cacheControlMaxAgeParamValue, IReadOnlyStoredFile vaultFile, ContentTypeInfo fileContentInfo, string desiredFileName = null)
    {
        var rangeList = new List<long[]>();
        var multipartHeaderList = new List<string[]>();

        // CR and LF are stripped from the MIME type and the file name because both end up in
        // response headers.
        var mimeType = fileContentInfo.MimeType.RemoveCrLf();

        var fileName = (string.IsNullOrEmpty(desiredFileName) ? vaultFile.Name : desiredFileName).RemoveCrLf();
        if (string.IsNullOrEmpty(mimeType))
            mimeType = HeaderContentTypeDefaultValue;

        // Parse HTTP headers first to determine is it request for full file content, part of it, or garbage
        var statusCode = ParseRequestRange(request, vaultFile.Length, mimeType, ref rangeList, ref multipartHeaderList);
        // Reached when a Range header was present but none of its ranges fit the file; the
        // exception ends the request before any response header is set.
        if (statusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            throw new HttpException(HttpStatusCode.RequestedRangeNotSatisfiable, "Incorrect Request range");

        response.StatusCode = (int) statusCode;
        response.Headers.AcceptRanges = "bytes";

        var headers = response.GetTypedHeaders();
        headers.ContentType = GetContentType(statusCode, rangeList, mimeType);
        // Uses attachment only when the query parameter named by
        // HeaderContentDispositionAttachment equals "1". FileNameStar sends the name as an encoded
        // filename* parameter, so non-ASCII names survive.
        headers.ContentDisposition = new ContentDispositionHeaderValue(IsFileDownloading(request) ? "attachment" : "inline")
        {
            FileNameStar = fileName
        };
        headers.ContentRange = GetContentRange(statusCode, rangeList, vaultFile.Length);
        // Must equal the number of bytes FillContentBody writes for the same range and header
        // lists.
        headers.ContentLength = GetContentLength(statusCode, rangeList, multipartHeaderList, vaultFile.Length);
        headers.CacheControl = new CacheControlHeaderValue()
        {
            Private = true,
            MaxAge = TimeSpan.FromSeconds(cacheControlMaxAgeParamValue)
        };

        // HEAD requests get the same headers but no body.
        if (HttpMethods.IsGet(request.HttpRequest.Method))
        {
           try
           {
               await FillContentBody(response, (int)statusCode, rangeList, multipartHeaderList, vaultFile).ConfigureAwait(false);
           }
           catch (IOException e)
           {
               // On a read failure the response is reset and the error is rethrown as a 500 for
               // the caller to report.
               response.Clear();
               throw new HttpException(HttpStatusCode.InternalServerError, e.Message);
           }
        }

        return 0;
    }

    private static bool IsFileDownloading(IHttpRequest request) =>
        request.HttpRequest.Query[HeaderContentDispositionAttachment] == "1";
    
    /// <summary>
    /// Turns each range of the Range header into an inclusive [from, to] pair clamped to the file
    /// and drops those that cannot be served. Ranges keep request order and are not merged, so
    /// duplicates produce repeated parts. Returns 200 with no Range header, 206 when at least one
    /// range survives, and 416 otherwise.
    /// </summary>
    private static HttpStatusCode ParseRequestRange(IHttpRequest request, long fileLength, string contentType, ref List<long[]> rangeList, ref List<string[]> multipartHeaderList)
    {
        var httpRangeHeader = request.HttpRequest.GetTypedHeaders().Range;
        if (httpRangeHeader == null)
            return HttpStatusCode.OK;
        foreach (var range in httpRangeHeader.Ranges)
        {
            var rangeFrom = range.From ?? -1;
            var rangeTo = range.To ?? -1;
            // Suffix form "-N": for a 1000-byte file, "-500" gives from = 1000 - 500 = 500 and to
            // = 999, the last 500 bytes; "-999" or larger gives the whole file, 0-999.
            if (rangeFrom == -1)
            {
                if (rangeTo >= 0)
                {
                    if (rangeTo >= fileLength - 1)
                    {
                        rangeTo = fileLength - 1;
                        rangeFrom = 0;
                    }
                    else
                    {
                        rangeFrom = fileLength - rangeTo;
                        rangeTo = fileLength - 1;
                    }
                }
            }
            else
            {
                // An explicit end is clamped to the last byte, so "100-5000" on 1000 bytes becomes
                // 100-999; a start beyond the clamped end marks the range invalid.
                if (rangeTo >= 0)
                {
                    if (rangeTo >= fileLength - 1)
                        rangeTo = fileLength - 1;
                    if (rangeTo < rangeFrom)
                    {
                        rangeTo = -1;
                        rangeFrom = -1;
                    }
                }
                else
                {
                    // Open form "N-": "200-" becomes 200-999. A start at or past the file length
                    // drops the range, so on an empty file every such range is dropped.
                    if (rangeFrom < fileLength)
                        rangeTo = fileLength - 1;
                    else
                        rangeFrom = -1;
                }
            }

            if (rangeFrom >= 0 & rangeTo >= 0)
                rangeList.Add(new[] {rangeFrom, rangeTo});
        }

        // A single range is sent as a plain 206 body, with its headers coming from GetContentType
        // and GetContentRange.
        if (rangeList.Count == 1)
            return HttpStatusCode.PartialContent;
        if (rangeList.Count > 1)
        {
            // Each part gets three header lines: the boundary delimiter, the file's content type,
            // and its own Content-Range such as "bytes 0-9/1000".
            foreach (var range in rangeList)
                multipartHeaderList.Add(new[] {"--" + BoundaryStringValue, "Content-Type: " + contentType, "Content-Range: " + string.Format(CultureInfo.InvariantCulture, HeaderContentRangeSatisfailableFormat, range[0], range[1], fileLength)});
            return HttpStatusCode.PartialContent;
        }

        return HttpStatusCode.RequestedRangeNotSatisfiable;
    }

    private static async Task FillContentBody(HttpResponse response, int statusCode, List<long[]> rangeList, List<string[]> multipartHeaderList, IReadOnlyStoredFile vaultFile)
    {
        // Full download; the boolean passed is true only when the Items flag exists and is false,
        // meaning the request had no standard Authorization header.
        if (statusCode == (int) HttpStatusCode.OK)
            await vaultFile.DownloadAsync(response, response.HttpContext.Items[IsClientRequestStandardAuthorizedKey] is bool isStandardAuthorized && !isStandardAuthorized).ConfigureAwait(false);
        else if (statusCode == (int) HttpStatusCode.PartialContent)
        {
            if (rangeList.Count == 1)
            {
                long[] range = rangeList[0];
                // The length is inclusive of both ends, so range 500-999 downloads 500 bytes.
                await vaultFile.DownloadAsync(response, range[0], range[1] - range[0] + 1L).ConfigureAwait(false);
            }
            else if (rangeList.Count > 1)
            {
                // ASCII encoding keeps character counts equal to byte counts, which
                // GetContentLength relies on. The last argument leaves response.Body open when the
                // writer is disposed, and -1 selects the default buffer size.
                StreamWriter writer = new StreamWriter(response.Body, Encoding.ASCII, -1, true);
                try
                {
                    // Multipart framing uses CRLF line ends regardless of platform.
                    writer.NewLine = "\r\n";

                    for (int i = 0; i <= rangeList.Count - 1; i++)
                    {
                        long[] range = rangeList[i];
                        string[] headerLines = multipartHeaderList[i];
                        foreach (var line in headerLines)
                            await writer.WriteLineAsync(line).ConfigureAwait(false);

                        await writer.WriteLineAsync().ConfigureAwait(false);
                        // Flushing here puts the part headers into the body before DownloadAsync
                        // writes file bytes directly to the response; without it the buffered text
                        // would land after the data.
                        await writer.FlushAsync().ConfigureAwait(false);

                        await vaultFile.DownloadAsync(response, range[0], range[1] - range[0] + 1L).ConfigureAwait(false);

                        // CRLF that ends each part before the next delimiter.
                        await writer.WriteLineAsync().ConfigureAwait(false);
                    }

                    // Closing delimiter followed by one more CRLF; both are counted in
                    // GetContentLength.
                    await writer.WriteLineAsync("--" + BoundaryStringValue + "--").ConfigureAwait(false);
                    await writer.WriteLineAsync().ConfigureAwait(false);
                    await writer.FlushAsync().ConfigureAwait(false);
                }
                finally
                {
                    await Task.WhenAll(writer.DisposeAsync().AsTask()).ConfigureAwait(false);
                }
            }
        }
    }

    private static MediaTypeHeaderValue GetContentType(HttpStatusCode statusCode, List<long[]> rangeList, string contentType)
    {
        // Multiple ranges use multipart/byteranges with the shared boundary. Otherwise the file's
        // MIME type is parsed, which throws if the stored value is not a valid media type.
        if ((statusCode == HttpStatusCode.PartialContent) & rangeList.Count > 1)
            return new MediaTypeHeaderValue("multipart/byteranges")
            {
                Boundary = BoundaryStringValue
            };
        return MediaTypeHeaderValue.Parse(contentType);
    }
    private static ContentRangeHeaderValue? GetContentRange(HttpStatusCode statusCode, List<long[]> rangeList, long fileLength)
    {
        // Only a single range gets a top-level Content-Range; multipart responses carry one per
        // part, and 200 responses have none.
        if (statusCode == HttpStatusCode.PartialContent & rangeList.Count == 1)
        {
            var range = rangeList[0];
            return new ContentRangeHeaderValue(range[0], range[1], fileLength);
        }
        if (statusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            return new ContentRangeHeaderValue(fileLength);

        return null;
    }
    private static long GetContentLength(HttpStatusCode statusCode, List<long[]> rangeList, List<string[]> multipartHeaderList, long fileLength)
    {
        if (statusCode == HttpStatusCode.OK)
                return fileLength;
            if (statusCode == HttpStatusCode.PartialContent)
            {
                if (rangeList.Count == 1)
                {
                    var range = rangeList[0];
                    return range[1] - range[0] + 1L;
                }

                if (rangeList.Count > 1)
                {
                    // Each part adds its data bytes, each header line plus its CRLF, and 4 for the
                    // blank line after the headers and the CRLF after the data. Example: part 0-9
                    // with header lines of 10, 20 and 30 characters adds 10 + 12 + 22 + 32 + 4 =
                    // 80.
                    long length = 0L;
                    int num = 0;
                    int i = 0;
                    string[] headerLines = null;
                    for (i = 0; i <= rangeList.Count - 1; i++)
                    {
                        long[] range = rangeList[i];
                        headerLines = multipartHeaderList[i];
                        length = length + (range[1] - range[0] + 1L);
                        num = 0;
                        while (num < headerLines.Length)
                        {
                            length = length + ((headerLines[num].Length) + 2);
                            num = num + 1;
                        }

                        length = length + 4L;
                    }

                    // The closing delimiter is the boundary plus four dashes, followed by two
                    // CRLFs of 2 bytes each.
                    length = length + (BoundaryStringValue.Length + 4 + (2 * 2));
                    return length;
                }
            }

            // Any other status has no body length.
            return 0L;
    }
}
