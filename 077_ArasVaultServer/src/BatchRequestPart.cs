/*
 * Splits a multipart batch body into separate HTTP requests. ParseBatchRequestContent cuts the
 * body at the boundary and passes each part's text to the constructor, which separates the request
 * line, the headers and the body. Each part keeps its method, a URI made absolute from the Host
 * header when needed, the other headers, and the raw header text.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Aras.Vault.Server
{
	//Stores headers, data and Uri of current batch part 
	internal class BatchRequestPart : IBatchRequestPart
	{
		internal BatchRequestPart(string batchPartContent, string urlScheme = "")
		{
			Headers = new NameValueCollection();

			// The lazy headers group stops at the first blank line, so blank lines inside the body
			// stay in Body. If there is no blank line at all, the match fails and both the headers
			// and Body are empty.
			Regex bodyRegex = new Regex(@"(?<headers>.*?)\r\n\r\n(?<body>.*)", RegexOptions.Singleline);
			Match match = bodyRegex.Match(batchPartContent);
			var headerDataList = match.Groups["headers"].Value;
			Body = match.Groups["body"].Value;

			var headers = headerDataList.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
			var request = headers.Length > 0 ? headers[0] : string.Empty;
			var allHeaders = headers.Skip(1);

			RawHeadersData = string.Join("\r\n", allHeaders);

			string? relativeUrl = null;
			foreach (var header in allHeaders)
			{
				var headerString = header.Split(':', 2);
				switch (headerString[0].Trim())
				{
					case "Host":
						relativeUrl = headerString[1].Trim();
						break;
					case "Content-Length":
						// Skip this header
						break;
					default:
						Headers.Add(headerString[0].Trim(), headerString[1].Trim());
						break;
				}
			}

			var requestDataRegex = new Regex(@"(:?\W*)(?<method>GET|POST|PATCH|PUT|OPTIONS|HEAD|DELETE|CONNECT|TRACE) (?<url>.*?) HTTP/(.*?)", RegexOptions.Singleline);
			var parsedRequest = requestDataRegex.Match(request);
			Uri = parsedRequest.Groups["url"].Value;
			Method = parsedRequest.Groups["method"].Value;

			if (!string.IsNullOrEmpty(relativeUrl) && !(Regex.IsMatch(Uri, @"^http(s)?://.*")))
			{
				Uri = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}", urlScheme, relativeUrl, Uri);
			}
		}

		internal static BatchRequestPart[] ParseBatchRequestContent(string requestBody, string boundary, string urlScheme = "")
		{
			// \G pins each match to where the previous one ended, so parsing stops at the first
			// text that doesn't fit. An optional boundary line and the text up to the next blank
			// line are skipped; the content then runs lazily to the next boundary line or the
			// closing --boundary--.
			var batchPartsRegexStringTemplate = @"\G(?:--{0}.*?\r\n\r\n)?(?<content>.*?)(?:--{0}\W*\r\n|--{0}--)";
			var batchPartsRegex = new Regex(string.Format(CultureInfo.InvariantCulture, batchPartsRegexStringTemplate, Regex.Escape(boundary ?? string.Empty)), RegexOptions.Singleline);
			var batchParts = batchPartsRegex.Matches(requestBody.Trim());
			var batchRequestParts = new BatchRequestPart[batchParts.Count];
			for (var i = 0; i < batchParts.Count; i++)
			{
				batchRequestParts[i] = new BatchRequestPart(batchParts[i].Groups["content"].Value.Trim(), urlScheme);
			}
			return batchRequestParts;
		}

        public string RawHeadersData { get; }
        public NameValueCollection Headers { get; }
        public string Method { get; }
        public string Uri { get; }
        public string Body { get; }
    }
}
