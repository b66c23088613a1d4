/*
 * Implements the authentication broker SOAP service for file download tokens. Each operation goes
 * through ExecuteServiceCall, which takes the database name from the first download parameter set,
 * and only for GetFileDownloadToken falls back to the name stored in the session.
 * ExecuteServiceCall then opens the database state with a forced isolation level if the context
 * has one, runs the broker call and disposes the database. Failures are logged and rethrown as
 * plain exceptions: validation errors keep their message, while every other error gets a generic
 * one.
 */
using Aras.Server.Core;
using Aras.Server.Core.BrokerService;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.ServiceModel;
using System.Xml.Serialization;
using Aras.Server.Database;

namespace Aras.Server.WebServices
{
    internal class AuthenticationBrokerWebService : IAuthenticationBrokerWebService
    {
        private readonly ILogger<AuthenticationBrokerWebService> _logger;
        private readonly ITempContextAuthenticationBrokerImplementation _authenticationBrokerImplementation;
        private readonly IDatabase _database;
        private readonly IInnovatorContext _innovatorContext;

        public AuthenticationBrokerWebService(
            ILogger<AuthenticationBrokerWebService> logger,
            ITempContextAuthenticationBrokerImplementation authenticationBrokerImplementation,
            IInnovatorContext innovatorContext,
            IDatabase database)
        {
            _logger = logger;
            _authenticationBrokerImplementation = authenticationBrokerImplementation;
            _innovatorContext = innovatorContext;
            _database = database;
        }

        public string GetFileDownloadToken(FileDownloadParameters param)
        {
            // Only this operation allows the database name to come from the session when the
            // parameters carry none.
            return ExecuteServiceCall(
                method: () => this._authenticationBrokerImplementation.GetFileDownloadToken(param),
                useFallbackSessionDb: true,
                parameters: param);
        }

        /// <summary>
        /// Проверяем токен
        /// </summary>
        /// <param name="token"></param>
        public void ValidateFileDownloadToken(string token, FileDownloadParameters param)
        {
            // Validation returns nothing, so the lambda returns string.Empty only to fit the
            // Func<T> shape of ExecuteServiceCall.
            ExecuteServiceCall<string>(
                method: () =>
                {
                    _authenticationBrokerImplementation.ValidateFileDownloadToken(token, param);
                    return string.Empty;
                },
                useFallbackSessionDb: false,
                parameters: param);
        }

        /// <summary>
        /// This method does not do rechecks (as double check would break previous usage of manually created tokens; no documentation about creating such tokens)
        /// It checks if token exists, deletes the token and promotes access.
        /// Don't use this method for single-check scenario.. use ValidateFileDownloadTokenAndPromote methods + PromoteAccessToken(if needed)
        /// </summary>
        public string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param)
        {
            return ExecuteServiceCall(
                method: () => _authenticationBrokerImplementation.ValidateFileDownloadTokenAndPromote(token, param),
                useFallbackSessionDb: false,
                parameters: param);
        }

        public string ValidateFileDownloadTokenAndPromoteAccessToken(string token, FileDownloadParameters param)
        {
            return ExecuteServiceCall(
                method: () => _authenticationBrokerImplementation.ValidateFileDownloadTokenAndPromoteAccessToken(token, param),
                useFallbackSessionDb: false,
                parameters: param);
        }

        public string[] GetFilesDownloadTokens(FileDownloadParameters[] parameters)
        {
            // Only the first element's dbName is used, so all parameter sets in the batch are
            // served from that one database.
            return ExecuteServiceCall(
                method: () => _authenticationBrokerImplementation.GetFilesDownloadTokens(parameters),
                useFallbackSessionDb: false,
                parameters: parameters);
        }

        private T ExecuteServiceCall<T>(
            Func<T> method,
            bool useFallbackSessionDb,
            params FileDownloadParameters[] parameters)
        {
            // Both a null array and a null first element are rejected before the try block, so
            // this exception is not logged or wrapped.
            if (parameters == null || parameters.Length == 0 || parameters[0] == null)
            {
                throw new Exception("Parameters list is empty");
            }

            var dbName = parameters[0].dbName;

            if (useFallbackSessionDb && string.IsNullOrEmpty(dbName))
            {
                // The session's dbName is read only when the first parameter set left it null or
                // empty.
                dbName = AuthenticationBrokerImplementation.GetContextParam("dbName", /* unencoded */ _innovatorContext.Session);
            }

            try
            {
                // Thrown inside the try block, so a blank name reaches the general catch and comes
                // out as the "Unknown exception" wrapper with this exception as the inner one.
                if (string.IsNullOrWhiteSpace(dbName))
                {
                    throw new ArgumentNullException(nameof(dbName));
                }
                
                // A forced isolation level from the context takes precedence; otherwise the
                // database is set up with Unspecified.
                if (DBInternal.TryGetForcedIsolationLevel(this._innovatorContext, out var isolationLevel))
                {
                    this._database.InitGlobalDBVariables(dbName, isolationLevel, Core.ApplicationIntent.None);
                }
                else
                {
                    this._database.InitGlobalDBVariables(dbName, IsolationLevel.Unspecified, Core.ApplicationIntent.None);
                }


                // The using block disposes the database whether the call returns or throws, after
                // InitGlobalDBVariables has run for this call.
                using (_database)
                {
                    return method();
                }
            }
            catch (AuthenticationBrokerValidationException exc)
            {
                // Validation failures keep their original message in the outer exception, so
                // callers can see why a token was rejected.
                _logger.LogError(exc, exc.Message);
                throw new Exception(exc.Message, exc);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, exc.Message);
                throw new Exception("Unknown exception on AuthenticationBrokerWebService", exc);
            }
        }
    }
}
