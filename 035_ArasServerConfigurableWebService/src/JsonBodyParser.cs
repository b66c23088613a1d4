/*
 * Parses a request body into a JsonDocument from a stream or a string. Malformed JSON is logged
 * and gives null rather than an exception, so callers must check for null; other exception types
 * still propagate.
 */
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices
{
	internal static class JsonBodyParser
	{
		internal static JsonDocument Parse(Stream body, ILogger logger)
		{
			JsonDocument requestBody = null;

			try
			{
				// Blocks on the async parse so the method stays synchronous.
				requestBody = JsonDocument.ParseAsync(body).ConfigureAwait(false).GetAwaiter().GetResult();
			}
			catch (JsonException exception)
			{
				logger.LogError(exception, @"Failed to parse request JSON body.");
			}

			return requestBody;
		}

		internal static JsonDocument Parse(string body, ILogger logger)
		{
			try
			{
				return JsonDocument.Parse(body);
			}
			catch (JsonException exception)
			{
				logger.LogError(exception, @"Failed to parse request JSON body.");
			}

			return null;
		}
	}
}
