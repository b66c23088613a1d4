/*
 * Issues a vault file-upload access token for another user on behalf of the vault administrator.
 * ValidateQuery admits only the configured vault admin and requires a database name and an access
 * token. It resolves the token to a user name, either by looking up an APIKEY_ value in the
 * database or by validating the token as a JWT and taking its subject. ExecuteQueryAsync then
 * requests an impersonation token for that user and database from the discovery document's token
 * endpoint, and PostProcessResult returns it as JSON with status 200. The user name written during
 * validation is the state the later steps depend on.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Configuration;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication.Extensions;
using Aras.Server.OAuth;
using Aras.Server.OData;
using Aras.ConfigurableWebServices.Models;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing
{
	internal class CwsFileUploadTokenProcessor : CwsProcessorBase<CwsFileUploadTokenContext, CwsFileUploadTokenContexCreator>
	{
		private readonly ITokenProviderFactory _tokenProviderFactory;
		private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
		private readonly IDatabase _database;
		private readonly ITokenProtectedFunctions _tokenProtectedFunctions;
		private readonly ILogonUserInfo _logonUserInfo;
		private readonly JwtBearerOptions _jwtBearerOptions;
		private readonly CwsServiceOptions _cwsOptions;

		public CwsFileUploadTokenProcessor(
			CwsFileUploadTokenContexCreator processingContextCreator,
			ITokenProviderFactory tokenProviderFactory,
			IDiscoveryDocumentProvider discoveryDocumentProvider,
			IDatabase database,
			ITokenProtectedFunctions tokenProtectedFunctions,
			ILogonUserInfo logonUserInfo,
			IOptions<JwtBearerOptions> jwtBearerOptions,
			IOptions<CwsServiceOptions> cwsOptions,
			ILogger<CwsFileUploadTokenProcessor> logger)
			: base(processingContextCreator, logger)
		{
			_tokenProviderFactory = tokenProviderFactory;
			_discoveryDocumentProvider = discoveryDocumentProvider;
			_database = database;
			_tokenProtectedFunctions = tokenProtectedFunctions;
			_logonUserInfo = logonUserInfo;
			// A null options wrapper leaves the field null rather than throwing here.
			_jwtBearerOptions = jwtBearerOptions?.Value;
			_cwsOptions = cwsOptions?.Value;
		}

		protected override void ValidateQuery(CwsFileUploadTokenContext processingContext)
		{
			// The user name comparison ignores case, and any other caller gets a Forbidden error
			// before the request data is examined.
			if (!_logonUserInfo.ArasUser.Equals(_cwsOptions.VaultAdminName, StringComparison.OrdinalIgnoreCase))
			{
				throw new ForbiddenException("Access denied");
			}

			// The null-conditional covers a missing RequestTokenData as well as an empty name.
			if (string.IsNullOrEmpty(processingContext.RequestTokenData?.DbName))
			{
				ThrowMissingRequestParameterException<CwsFileUploadTokenRequestData>("DataBase", nameof(CwsFileUploadTokenRequestData.DbName));
			}

			if (string.IsNullOrEmpty(processingContext.RequestTokenData?.AccessToken))
			{
				ThrowMissingRequestParameterException<CwsFileUploadTokenRequestData>("Access token", nameof(CwsFileUploadTokenRequestData.AccessToken));
			}

			// The prefix test is case-sensitive, and a token starting with APIKEY_ is treated as
			// an API key and never as a JWT.
			if (processingContext.RequestTokenData.AccessToken.StartsWith("APIKEY_"))
			{
				processingContext.RequestTokenData.UserName = GetUserNameFromApiKey(processingContext.RequestTokenData.AccessToken);
			}
			else
			{
				var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
				SecurityToken validatedToken;
				// ValidateToken throws when the token fails the configured validation parameters,
				// so reaching the next line means the token was accepted.
				tokenHandler.ValidateToken(processingContext.RequestTokenData.AccessToken, _jwtBearerOptions.TokenValidationParameters, out validatedToken);

				// The subject claim of the validated token becomes the user to impersonate.
				var jsonToken = (System.IdentityModel.Tokens.Jwt.JwtSecurityToken)validatedToken;
				processingContext.RequestTokenData.UserName = jsonToken.Subject;
			}
		}

		protected override async Task ExecuteQueryAsync(CwsFileUploadTokenContext processingContext)
		{
			// Relies on ValidateQuery having filled UserName, while DbName comes straight from the
			// request.
			processingContext.FileUploadAccessToken = await GetAccessToken(processingContext.RequestTokenData.UserName, processingContext.RequestTokenData.DbName);
		}

		protected override IODataResponse PostProcessResult(CwsFileUploadTokenContext processingContext)
		{
			return new JSONResponse(
				JsonSerializer.Serialize(new CwsFileUploadTokenResponseData { VaultAccessToken = processingContext.FileUploadAccessToken }),
				200);
		}

		private async Task<string> GetAccessToken(string userName, string dbName)
		{
			// The discovery document supplies the token endpoint, where the impersonation provider
			// then obtains a token for the given user and database.
			DiscoveryDocument discoveryDocument = await _discoveryDocumentProvider.GetDiscoveryDocumentAsync();
			ITokenProvider tokenProvider = _tokenProviderFactory.CreateImpersonateTokenProvider(
				discoveryDocument.TokenEndpoint,
				userName,
				dbName);

			return tokenProvider.GetAccessToken();
		}

		private string GetUserNameFromApiKey(string apiKey)
		{
			// Looks up the login name that owns the key, and a null or empty result becomes an
			// UnauthorizedAccessException.
			var username = UsernameFromDataSet(_database.InnDatabase.ExecuteSelectCommand(SqlQuery(), SqlParameters(apiKey)));

			if (string.IsNullOrEmpty(username))
			{
				throw new UnauthorizedAccessException("ApiKey is not valid");
			}

			return username;
		}

		private string SqlQuery()
		{
			// Joins the user table with the token-protected CWS_APIKEY table function, which takes
			// the protection token as its argument; table names come from GetTableName, and both
			// values are bound as parameters.
			return $@"SELECT LOGIN_NAME
FROM {_database.InnDatabase.GetTableName("USER")} IUser
JOIN [tokenprotected].{_database.InnDatabase.GetTableName("CWS_APIKEY")}(@token) ApiKey
ON IUser.ID = ApiKey.KEY_USER
WHERE ApiKey.APIKEY = @apiKey;";
		}

		private InnovatorDBCommandParameterCollection SqlParameters(string apiKey)
		{
			var sqlParameterCollection = new InnovatorDBCommandParameterCollection();
			// @token carries the function protection token, and @apiKey carries the full key text
			// including its APIKEY_ prefix.
			sqlParameterCollection.Add("@token", InnovatorDataType.String, _tokenProtectedFunctions.FunctionProtectionToken);
			sqlParameterCollection.Add("@apiKey", InnovatorDataType.String, apiKey);

			return sqlParameterCollection;
		}

		private static string UsernameFromDataSet(IInnovatorDataSet dataSet)
		{
			// Returns null when LOGIN_NAME is null, which GetUserNameFromApiKey treats as an
			// invalid key.
			return dataSet.IsNull("LOGIN_NAME") ? null : dataSet["LOGIN_NAME"].ToString();
		}

		private static void ThrowMissingRequestParameterException<TData>(string exceptionParameterName, string propName)
		{
			// Reflection reads the JsonPropertyName of the named property so the error names the
			// field as clients send it; for example, a missing DbName reports "DataBase parameter
			// missing(...)" with that JSON name in the parentheses.
			string missingParameterName = typeof(TData).GetProperty(propName).GetCustomAttribute<JsonPropertyNameAttribute>().Name;
			throw new BadRequestException($"{exceptionParameterName} parameter missing({missingParameterName})");
		}
	}
}
