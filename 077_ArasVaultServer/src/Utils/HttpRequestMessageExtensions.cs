using System.Net;
using System.Net.Http;

namespace Aras.Vault.Server.Utils
{
	/// <summary>
	/// Extension methods for the <see cref="HttpRequestMessage"/> class
	/// </summary>
	internal static class HttpRequestMessageExtensions
	{
		/// <summary>
		/// Puts cookie container into the request
		/// </summary>
		/// <param name="request">HTTP request message</param>
		/// <param name="container">The cookie container</param>
		public static void SetCookieContainer(this HttpRequestMessage request, CookieContainer container)
		{
			// The container is stored under the "cookie-container" options key, and code that
			// reads the cookies must look them up with this exact name and type.
			request.Options.Set(new HttpRequestOptionsKey<CookieContainer>("cookie-container"), container);
		}
	}
}
