/*
 * Resolves a file's content types by testing its extension against the regular expressions of
 * FileType items fetched from the server at the configured URL. GetContentTypeInfos extracts the
 * extension, obtains the file type list from the cache under a per-database key, and collects
 * every type whose expression matches. The cache is given two loaders: GetFileTypeLastUpdateDate
 * fetches the newest modified_on among FileTypes, and GetFileTypeInfoFromServer downloads the
 * regex-enabled FileTypes sorted by priority. Both send AML through the injected request service
 * with the stored headers and throw SoapFaultException on a fault.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Vault.Server.Exceptions;

namespace Aras.Vault.Server.Utils
{
	internal class RegularExpressionFileTypeResolverStrategy : IFileTypeResolverStrategy
	{
		private readonly IRequestSender _requestSender;
		private readonly IHttpRequestService _httpRequestService;
		private readonly IFileTypeInfoCache<RegularExpressionFileTypeInfo> _fileTypeInfoCache;
		private readonly Uri _innovatorServerUrl;
		private readonly string _cacheKey;
		private IEnumerable<KeyValuePair<string, string>> _headers;

		[SuppressMessage("ReSharper", "SuggestBaseTypeForParameter",
			Justification = "NOTE: code should be minimized for C++ implementation")]
		public RegularExpressionFileTypeResolverStrategy(
			Uri innovatorServerUrl,
			IRequestSender requestSender,
			string dbName,
			IEnumerable<KeyValuePair<string, string>> headers,
			IHttpRequestService httpRequestService,
			IFileTypeInfoCache<RegularExpressionFileTypeInfo> fileTypeInfoCache)
		{
			_requestSender = requestSender;
			_headers = headers;
			_httpRequestService = httpRequestService;
			_fileTypeInfoCache = fileTypeInfoCache;
			_innovatorServerUrl = innovatorServerUrl;
			// Keying by database name keeps the file type lists of different databases apart in
			// the cache; for dbName "Main" the key is
			// "RegularExpressionFileTypeResolverStrategy_Main".
			_cacheKey = "RegularExpressionFileTypeResolverStrategy_" + dbName;
		}

		private static string GetFileExt(string fileName)
		{
			// Takes everything from the first dot on, dot included, so "report.tar.gz" gives
			// ".tar.gz" and a name with no dot gives null.
			int num = fileName.IndexOf('.', StringComparison.OrdinalIgnoreCase);
			if (num >= 0)
				return fileName.Substring(num, fileName.Length - num);
			return null;
		}

		public async Task<ContentTypeInfo[]> GetContentTypeInfos(FileTypeResolverContext resolverContext, ContentTypeInfo[] resolvedContentTypes)
		{
			if (resolvedContentTypes != null && resolvedContentTypes.Length > 0)
				return resolvedContentTypes;

			Trace.Write("Enter", "RegularExpressionFileTypeResolverStrategy GetContentTypeInfos");
			string fileExtension = GetFileExt(resolverContext.FileName);

			// Without an extension there is nothing to match, so null is returned to mean
			// unresolved.
			if (string.IsNullOrEmpty(fileExtension))
				return null;

			// Both loader methods are passed as delegates for the cache to call, keyed by
			// _cacheKey.
			var regularExpressionFileTypeInfos = await _fileTypeInfoCache.GetCachedFileTypes(_cacheKey, GetFileTypeLastUpdateDate, GetFileTypeInfoFromServer);

			if (regularExpressionFileTypeInfos == null || regularExpressionFileTypeInfos.Count == 0)
				return null;

			ContentTypeInfo[] contentTypes = GetMatchedContentTypeInfos(fileExtension, regularExpressionFileTypeInfos);

			// if a file type was given and it is among the matched file types (by file extension) then return it alone as resolved
			if (contentTypes != null && !string.IsNullOrEmpty(resolverContext.UserDefinedFileTypeId))
			{
				// The id comparison ignores case; if the user's file type is not among the
				// matches, the full list of extension matches is kept.
				ContentTypeInfo foundFileType = contentTypes.FirstOrDefault(fileType => string.Equals(fileType.FileTypeId, resolverContext.UserDefinedFileTypeId, StringComparison.OrdinalIgnoreCase));

				if (foundFileType != null)
				{
					contentTypes = new[] { foundFileType };
				}
			}

			Trace.Write("Exit", "RegularExpressionFileTypeResolverStrategy GetContentTypeInfos");

			return contentTypes;
		}

		internal async Task<DateTime> GetFileTypeLastUpdateDate()
		{
			// Asks for one FileType only, the most recently modified, so its modified_on serves as
			// a change marker for the whole list.
			string requestBody = "\r\n<Item type='FileType' action='get' select='modified_on' orderBy='modified_on DESC' maxRecords='1' />";

			XmlDocument responseNode = await _httpRequestService.SendRequestAsync(_requestSender, _innovatorServerUrl, requestBody, _headers);

			if (XmlUtils.HasFault(responseNode, false))
			{
				throw new SoapFaultException(responseNode);
			}

			var resultNode = responseNode.SelectSingleNode(
				"*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and " +
				"(namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");

			var databaseLastUpdateModifiedOn = XmlUtils.GetItemProperty((XmlElement)resultNode, "modified_on");

			// Parsed with the invariant culture, the same way modified_on is parsed for each item
			// in GetFileTypeInfoFromServer.
			return Convert.ToDateTime(databaseLastUpdateModifiedOn, CultureInfo.InvariantCulture);
		}

		internal async Task<IReadOnlyCollection<RegularExpressionFileTypeInfo>> GetFileTypeInfoFromServer()
		{
			// Only FileTypes flagged use_regular_expression=1 are requested, with the fields
			// needed to build each RegularExpressionFileTypeInfo.
			string requestBody =
				"\r\n<Item type='FileType' action='get' select='id, priority, regular_expression, mimetype, modified_on'>\r\n\t<use_regular_expression>1</use_regular_expression>\r\n</Item>";

			XmlDocument responseNode = await _httpRequestService.SendRequestAsync(_requestSender, _innovatorServerUrl, requestBody, _headers);

			if (XmlUtils.HasFault(responseNode, true))
			{
				throw new SoapFaultException(responseNode);
			}

			var fileTypeFileNodes = responseNode.SelectNodes(
				"*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and " +
				"(namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");

			if (fileTypeFileNodes.Count == 0)
			{
				return null;
			}

			List<RegularExpressionFileTypeInfo> fileTypeInfos = new List<RegularExpressionFileTypeInfo>();

			foreach (XmlElement fileTypeElement in fileTypeFileNodes)
			{
				string fileTypeId = fileTypeElement.GetAttribute("id");

				string priorityAsString = XmlUtils.GetItemProperty(fileTypeElement, "priority");
				// An empty priority counts as 0; a non-numeric one makes Convert.ToInt32 throw
				// FormatException.
				int priority = string.IsNullOrEmpty(priorityAsString) ? 0 : Convert.ToInt32(priorityAsString, CultureInfo.InvariantCulture);

				string regularExpression = XmlUtils.GetItemProperty(fileTypeElement, "regular_expression");

				// Expressions are compiled and case-insensitive, so ".PDF" and ".pdf" match alike;
				// an item with no expression is kept with a null regex and skipped during
				// matching.
				var regex = string.IsNullOrEmpty(regularExpression) ? null : new System.Text.RegularExpressions.Regex(regularExpression, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

				var mimetype = XmlUtils.GetItemProperty(fileTypeElement, "mimetype");

				DateTime modifiedOn = Convert.ToDateTime(XmlUtils.GetItemProperty(fileTypeElement, "modified_on"), CultureInfo.InvariantCulture);

				fileTypeInfos.Add(new RegularExpressionFileTypeInfo(fileTypeId, priority, mimetype, modifiedOn, regex));
			}

			// Descending priority puts higher-priority matches first in the result, e.g. priority
			// 10 before 5; OrderByDescending is stable, so ties keep server order.
			var regularExpressionFileTypeInfos = fileTypeInfos.OrderByDescending(fileTypeInfo => fileTypeInfo.Priority).ToArray();

			return regularExpressionFileTypeInfos;
		}

		private static ContentTypeInfo[] GetMatchedContentTypeInfos(string fileExtension, IEnumerable<RegularExpressionFileTypeInfo> regularExpressionFileTypeInfos)
		{
			List<ContentTypeInfo> contentTypeInfos = new List<ContentTypeInfo>();

			foreach (var regularExpressionFileTypeInfo in regularExpressionFileTypeInfos)
			{
				// IsMatch tests the extension with its leading dot and finds a match anywhere in
				// it unless the pattern is anchored, so one extension can match several file
				// types.
				if (regularExpressionFileTypeInfo.RegularExpression != null && regularExpressionFileTypeInfo.RegularExpression.IsMatch(fileExtension))
				{
					contentTypeInfos.Add(new ContentTypeInfo(fileExtension, regularExpressionFileTypeInfo.FileTypeId, regularExpressionFileTypeInfo.MimeType));
				}
			}

			// An empty match list becomes null, which GetContentTypeInfos returns as unresolved.
			if (contentTypeInfos.Count <= 0)
			{
				return null;
			}
#pragma warning disable IDE0306 // Simplify collection initialization
			return contentTypeInfos.ToArray();
#pragma warning restore IDE0306 // Simplify collection initialization
		}
	}
}
