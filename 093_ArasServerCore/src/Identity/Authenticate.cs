using System.Collections.Generic;
using Aras.Mediator;
using Microsoft.AspNetCore.Http;

namespace Aras.Server.Core.Authentication
{
	/// <summary>
	/// Signs the caller of the request in: the ways of reading the caller's credentials are asked
	/// in their order, and the first that gives them is authenticated.
	/// </summary>
	public sealed record Authenticate(HttpContext HttpContext, IReadOnlyList<GetAuthenticateInfo.Action> GetAuthenticateInfoActions) : IAction;

	public static class GetAuthenticateInfo
	{
		/// <summary>A way of reading the credentials, as the message that reads them.</summary>
		public delegate IAction<BaseAuthenticateInfo> Action(Authenticate authenticate);
	}

	/// <summary>The credentials in the request's bearer token; null when it has none. AuthenticateInfo, when given, is used as it is.</summary>
	public sealed record GetBearerTokenAuthenticateInfo(HttpContext HttpContext, BaseAuthenticateInfo AuthenticateInfo) : IAction<BaseAuthenticateInfo>;

	/// <summary>The credentials of the request's user token (AUTHUSERTOKEN); null when it has none. AuthenticateInfo, when given, is used as it is.</summary>
	public sealed record GetUserTokenAuthenticateInfo(HttpContext HttpContext, BaseAuthenticateInfo AuthenticateInfo) : IAction<BaseAuthenticateInfo>;
}
