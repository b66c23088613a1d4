/*
 * Turns incoming HTTP requests and batch request parts into CwsRequestData, the request shape the
 * CWS processors work with. For a direct request, the service root is derived by cutting the OData
 * path and query string off the end of the display URL. For batch parts, the part's URI is first
 * checked against the batch's service root, and the relative path is taken from the segments after
 * "ws/", the service name and the version.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Primitives;

namespace Aras.Server.ConfigurableWebServices.Utils
{
	internal static class CwsRequestDataConverter
	{
		internal static async Task<CwsRequestData> ConvertHttpRequestAsync(HttpRequest request, string odataPath, bool loadBody = true)
		{
			string body = string.Empty;
			// The body is read except for GET and DELETE or when loadBody is false, in which case
			// Body stays empty.
			if (loadBody && !(HttpMethods.IsGet(request.Method) || HttpMethods.IsDelete(request.Method)))
			{
				body = await GetBodyAsStringAsync(request.Body);
			}

			string displayUrl = request.GetDisplayUrl();
			string queryString = request.QueryString.ToString();
#pragma warning disable CA1307 // Specify StringComparison for clarity
			// Cuts the OData path and query off the end: for a display URL ending in
			// "Parts?$top=2", odataPath "Parts" (5 characters) and query "?$top=2" (7 characters)
			// remove the last 12 characters, and the rest is the service root.
			string serviceRoot = displayUrl.Remove(displayUrl.Length - odataPath.Length - queryString.Length);
#pragma warning restore CA1307 // Specify StringComparison for clarity

			return new CwsRequestData
			{
				Headers = ToNameValueCollection(request.Headers),
				HttpMethod = request.Method,
				DisplayUrl = request.GetDisplayUrl(),
				EncodedUrl = request.GetEncodedUrl(),
				ODataPath = odataPath + queryString,
				ServiceRoot = serviceRoot,
				QueryString = queryString,
				Body = body,
			};
		}

		/// <summary>
		/// Batch parts reuse the part's own body, headers and method, and the display and encoded
		/// URLs are both the absolute URI.
		/// </summary>
		internal static Task<CwsRequestData> ConvertHttpRequestAsync(IBatchRequestPart requestPart, string serviceRoot)
		{
			// Throws BadRequestException when the part's URI does not sit under the batch's
			// service root.
			ValidateBatchPartServiceRoot(requestPart.RequestData.RequestUri, serviceRoot);

			string relativePath = GetRelativeCwsPartPath(requestPart.RequestData.RequestUri);

			string requestQuery = requestPart.RequestData.RequestUri.Query;

			CwsRequestData cwsRequestData = new CwsRequestData
			{
				Body = requestPart.RequestData.RequestBody,
				Headers = requestPart.RequestData.Headers,
				HttpMethod = requestPart.RequestData.Method,
				DisplayUrl = requestPart.RequestData.RequestUri.AbsoluteUri,
				EncodedUrl = requestPart.RequestData.RequestUri.AbsoluteUri,
				ODataPath = relativePath + requestQuery,
				ServiceRoot = serviceRoot,
				QueryString = requestQuery,
			};

			return Task.FromResult(cwsRequestData);
		}

		/// <summary>
		/// Performs the same conversion as for a batch part but from separate values, with the
		/// query string passed in rather than read from the URI.
		/// </summary>
		internal static Task<CwsRequestData> ConvertHttpRequestAsync(
			Uri requestUri,
			string serviceRoot,
			string requestBody,
			NameValueCollection headersCollection,
			string requestMethod,
			string requestQuery)
		{
			ValidateBatchPartServiceRoot(requestUri, serviceRoot);

			string relativePath = GetRelativeCwsPartPath(requestUri);

			CwsRequestData cwsRequestData = new CwsRequestData
			{
				Body = requestBody,
				Headers = headersCollection,
				HttpMethod = requestMethod,
				DisplayUrl = requestUri.AbsoluteUri,
				EncodedUrl = requestUri.AbsoluteUri,
				ODataPath = relativePath + requestQuery,
				ServiceRoot = serviceRoot,
				QueryString = requestQuery,
			};

			return Task.FromResult(cwsRequestData);
		}

		internal static async Task<string> GetBodyAsStringAsync(Stream body)
		{
			using (var reader = new StreamReader(body))
			{
				// Rewinds to the start first, so the stream must be seekable, and disposing the
				// reader also disposes the stream.
				body.Position = 0;
				return await reader.ReadToEndAsync();
			}
		}

		internal static NameValueCollection ToNameValueCollection(IDictionary<string, StringValues> query)
		{
			var collection = new NameValueCollection();
			foreach (string key in query.Keys)
			{
				// Multiple values under one key are joined with ';', so values "a" and "b" become
				// "a;b".
				collection.Add(key, string.Join(";", (string[])query[key]));
			}

			return collection;
		}

		private static string GetRelativeCwsPartPath(Uri requestUri)
		{
			int indexOfWsSegment = Array.FindIndex(requestUri.Segments, segment => segment.Equals("ws/", StringComparison.OrdinalIgnoreCase));
			// A URI with no "ws/" segment is returned whole.
			if (indexOfWsSegment == -1)
			{
				return requestUri.ToString();
			}

			return string.Concat(GetRelativePathSegmentsExceptServiceNameAndVersion(requestUri, indexOfWsSegment));
		}

		private static string[] GetRelativePathSegmentsExceptServiceNameAndVersion(Uri requestUri, int indexOfWsSegment)
		{
			// Skips "ws/" plus the two segments after it: for a path /server/ws/svc/1/Parts the
			// segments are "/", "server/", "ws/", "svc/", "1/" and "Parts", "ws/" sits at index 2,
			// and the result starts at index 5, giving "Parts".
			return requestUri.Segments[(indexOfWsSegment + 3)..];
		}

		private static void ValidateBatchPartServiceRoot(Uri requestUri, string batchRequestServiceRoot)
		{
			var batchRequestServiceRootUri = new Uri(batchRequestServiceRoot);

			if (!CheckUriContainsServiceRoot(requestUri, batchRequestServiceRootUri))
			{
				throw new BadRequestException($"The Request-URI service root '{requestUri}' must match the source batch request service root '{batchRequestServiceRoot}'.");
			}
		}

		private static bool CheckUriContainsServiceRoot(Uri uri, Uri serviceRootUri)
		{
			// The host is compared ignoring case, and every segment of the service root must
			// appear among the URI's segments; order, scheme and port are not compared.
			return
				uri.Host.Equals(serviceRootUri.Host, StringComparison.OrdinalIgnoreCase) &&
				serviceRootUri.Segments.Length == serviceRootUri.Segments.Intersect(uri.Segments).Count();
		}
	}
}
