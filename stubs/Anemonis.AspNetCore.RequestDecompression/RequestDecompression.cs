// Stand-in for the request decompression middleware package (not served by NuGet): the options, the
// three encodings and the middleware the server uses. The providers only name their encoding; the
// middleware hands the request on to ASP.NET Core's own request decompression, limited to the
// encodings added to the options.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.RequestDecompression;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Anemonis.AspNetCore.RequestDecompression
{
	public interface IDecompressionProvider
	{
		string EncodingName { get; }
	}

	public sealed class DeflateDecompressionProvider : IDecompressionProvider
	{
		public string EncodingName => "deflate";
	}

	public sealed class GzipDecompressionProvider : IDecompressionProvider
	{
		public string EncodingName => "gzip";
	}

	public sealed class BrotliDecompressionProvider : IDecompressionProvider
	{
		public string EncodingName => "br";
	}

	public sealed class DecompressionProviderCollection : Collection<Type>
	{
		public void Add<T>() where T : IDecompressionProvider, new() => Add(typeof(T));
	}

	public sealed class RequestDecompressionOptions
	{
		public DecompressionProviderCollection Providers { get; } = new DecompressionProviderCollection();
	}

	public sealed class RequestDecompressionMiddleware : IMiddleware
	{
		private readonly IRequestDecompressionProvider _provider;

		public RequestDecompressionMiddleware(IOptions<RequestDecompressionOptions> options, ILoggerFactory loggerFactory)
		{
			var encodings = options.Value.Providers
				.Select(type => ((IDecompressionProvider)Activator.CreateInstance(type)).EncodingName)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			_provider = new ServiceCollection()
				.AddSingleton(loggerFactory)
				.AddLogging()
				.AddRequestDecompression(o =>
				{
					foreach (var name in o.DecompressionProviders.Keys.Where(name => !encodings.Contains(name)).ToList())
					{
						o.DecompressionProviders.Remove(name);
					}
				})
				.BuildServiceProvider()
				.GetRequiredService<IRequestDecompressionProvider>();
		}

		public async Task InvokeAsync(HttpContext context, RequestDelegate next)
		{
			// Null when the request names no encoding or one that is not enabled: the body is left as it is.
			var decompressed = _provider.GetDecompressionStream(context);
			if (decompressed == null)
			{
				await next(context);
				return;
			}

			var body = context.Request.Body;
			context.Request.Body = decompressed;
			try
			{
				await next(context);
			}
			finally
			{
				context.Request.Body = body;
				await decompressed.DisposeAsync();
			}
		}
	}
}
