/*
 * Issues, checks and redeems file download tokens kept in one database table. GetFileDownloadToken
 * confirms the file row exists, stores a random token with the file, the logged-on user and an
 * expiry, and returns the token. GetTokenUserId finds the unexpired row matching both token and
 * file, and every validate entry point goes through it. Promote then deletes the row, looks up the
 * user's login name, and requests an impersonation access token for that user and database from
 * the token endpoint named in the discovery document.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Aras.Common.Cryptography;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.Core.BrokerService {

    /// <summary>
    /// Issues and checks file download tokens. A token is one row of FILE_DOWNLOAD_TOKEN (schema in
    /// Schema/FileDownloadToken.sql): the file, the user who asked for it and when it expires.
    /// Validating leaves the row; promoting deletes it and answers an access token of that user.
    /// </summary>
    internal class AuthenticationBrokerImplementation {
        /// <summary>
        /// Added to the current UTC time when a token is stored, so a token issued at 10:00:00 UTC
        /// stops matching after 10:05:00 UTC.
        /// </summary>
        internal static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes( 5 );

        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IDatabase _database;
        private readonly IDiscoveryDocumentProvider _documentProvider;
        private readonly ITokenProviderFactory _tokenProviderFactory;

        public AuthenticationBrokerImplementation(
            IInnovatorContext contextII,
            ILogonUserInfo logonUserInfo,
            IDatabase database,
            IInnovatorServerConfig serverConfig,
            ISymmetricAlgorithms algorithms,
            ICacheIdentity cacheIdentity,
            IPermissionsProvider permissionsProvider,
            ICacheItemType cacheItemType,
            IPermissions permissions,
            IDiscoveryDocumentProvider documentProvider,
            ITokenProviderFactory tokenProviderFactory,
            bool useTempContext ) {
            _logonUserInfo = logonUserInfo;
            _database = database;
            _documentProvider = documentProvider;
            _tokenProviderFactory = tokenProviderFactory;
        }

        /// <summary>The session value of that name as a string; null when it is not set.</summary>
        public static string GetContextParam( string name, IInnovatorSession session ) {
            return session?[name] as string;
        }

        private InnovatorDatabase Db => _database.InnDatabase;

        /// <summary>
        /// The table name is resolved through the database on each use rather than stored.
        /// </summary>
        private string TokenTable => Db.GetTableName( "FILE_DOWNLOAD_TOKEN" );

        /// <summary>A token for the logged-on user to download the file, if the file exists.</summary>
        public string GetFileDownloadToken( FileDownloadParameters param ) {
            // The checks run in order (file id, then user, then file row), and all of them finish
            // before anything is inserted; a null param counts as a missing file id.
            string fileId = param?.fileId;
            string userId = _logonUserInfo.ArasUserId;
            if ( string.IsNullOrEmpty( fileId ) ) {
                throw new AuthenticationBrokerValidationException( "The file id is not set." );
            }
            if ( string.IsNullOrEmpty( userId ) ) {
                throw new AuthenticationBrokerValidationException( "No user is logged on." );
            }
            // The query is parameterized, and the using block disposes the result set once
            // existence is known.
            using ( var file = Db.ExecuteSelectCommand( "SELECT [ID] FROM " + Db.GetTableName( "File" ) + " WHERE [ID]=@fileId", Parameters( "@fileId", fileId ) ) ) {
                if ( file.Eof ) {
                    throw new AuthenticationBrokerValidationException( "The file " + fileId + " does not exist." );
                }
            }

            // 16 bytes from a cryptographic random generator, written as 32 upper-case hexadecimal
            // characters.
            string token = Convert.ToHexString( RandomNumberGenerator.GetBytes( 16 ) );
            var parameters = Parameters( "@token", token, "@fileId", fileId, "@userId", userId );
            // The expiry is stored as UTC, matching the UtcNow that GetTokenUserId compares it
            // with.
            parameters.Add( "@expiresOn", InnovatorDataType.Date, DateTime.UtcNow.Add( TokenLifetime ) );
            Db.ExecuteSQL( "INSERT INTO " + TokenTable + " ([TOKEN],[FILE_ID],[USER_ID],[EXPIRES_ON]) VALUES (@token,@fileId,@userId,@expiresOn)", parameters );
            return token;
        }

        public string[] GetFilesDownloadTokens( FileDownloadParameters[] parameters ) {
            // Returns one token per entry, in order. The first entry that fails throws and nothing
            // is returned, but rows inserted for earlier entries stay in the table.
            return parameters.Select( GetFileDownloadToken ).ToArray();
        }

        /// <summary>Throws unless the token is issued for this file and has not expired.</summary>
        public void ValidateFileDownloadToken( string token, FileDownloadParameters param ) {
            // The returned user id is discarded; only the exception on a bad token matters here.
            GetTokenUserId( token, param );
        }

        public string ValidateFileDownloadTokenAndPromote( string token, FileDownloadParameters param ) {
            return Promote( token, param );
        }

        public string ValidateFileDownloadTokenAndPromoteAccessToken( string token, FileDownloadParameters param ) {
            return Promote( token, param );
        }

        /// <summary>The token is used up; the answer is an access token of the user it was issued to.</summary>
        private string Promote( string token, FileDownloadParameters param ) {
            // Validation comes first. The row is deleted before the user lookup and the token
            // request, so the token is used up even if either of those throws.
            string userId = GetTokenUserId( token, param );
            Db.ExecuteSQL( "DELETE FROM " + TokenTable + " WHERE [TOKEN]=@token", Parameters( "@token", token ) );

            string loginName;
            using ( var user = Db.ExecuteSelectCommand( "SELECT [LOGIN_NAME] FROM " + Db.GetTableName( "User" ) + " WHERE [ID]=@userId", Parameters( "@userId", userId ) ) ) {
                if ( user.Eof ) {
                    throw new AuthenticationBrokerValidationException( "The user of the download token does not exist." );
                }
                loginName = user.GetValue<string>( "LOGIN_NAME" );
            }

            // Both asynchronous calls are waited on synchronously. The discovery document supplies
            // the token endpoint, and the impersonation provider is built for the login name and
            // param.dbName.
            var document = _documentProvider.GetDiscoveryDocumentAsync().GetAwaiter().GetResult();
            return _tokenProviderFactory.CreateImpersonateTokenProvider( document.TokenEndpoint, loginName, param.dbName ).GetAccessTokenAsync().GetAwaiter().GetResult();
        }

        private string GetTokenUserId( string token, FileDownloadParameters param ) {
            // A null token or param becomes an empty string, which never matches a stored token
            // because issued tokens are always 32 characters.
            var parameters = Parameters( "@token", token ?? string.Empty, "@fileId", param?.fileId ?? string.Empty );
            parameters.Add( "@now", InnovatorDataType.Date, DateTime.UtcNow );
            // All three conditions must hold. A row for another file, or one whose expiry is not
            // later than now, is treated like an unknown token.
            using ( var row = Db.ExecuteSelectCommand( "SELECT [USER_ID] FROM " + TokenTable + " WHERE [TOKEN]=@token AND [FILE_ID]=@fileId AND [EXPIRES_ON]>@now", parameters ) ) {
                if ( row.Eof ) {
                    throw new AuthenticationBrokerValidationException( "The download token is not valid for this file." );
                }
                return row.GetValue<string>( "USER_ID" );
            }
        }

        private static InnovatorDBCommandParameterCollection Parameters( params string[] namesAndValues ) {
            var parameters = new InnovatorDBCommandParameterCollection();
            for ( int i = 0; i < namesAndValues.Length; i += 2 ) {
                parameters.Add( namesAndValues[i], InnovatorDataType.String, namesAndValues[i + 1] );
            }
            return parameters;
        }
    }
}
