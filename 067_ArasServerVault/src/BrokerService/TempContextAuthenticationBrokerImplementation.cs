/*
 * Exposes AuthenticationBrokerImplementation through the
 * ITempContextAuthenticationBrokerImplementation interface. It inherits all of the base class's
 * behavior and adds no members of its own.
 */
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.BrokerService;
using Aras.Server.Security;
using Aras.Common.Cryptography;

namespace Aras.Server.Vault.BrokerService {

    internal class TempContextAuthenticationBrokerImplementation: AuthenticationBrokerImplementation, ITempContextAuthenticationBrokerImplementation {
        /// <summary>
        /// Every dependency goes unchanged to the base constructor, followed by the fixed final
        /// argument true, which is the only setting this class contributes. The body is empty, so
        /// any change to the base constructor's parameter list must be copied here.
        /// </summary>
        public TempContextAuthenticationBrokerImplementation(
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
            ITokenProviderFactory tokenProviderFactory )
            : base( contextII, logonUserInfo, database, serverConfig, algorithms, cacheIdentity, permissionsProvider, cacheItemType, permissions, documentProvider, tokenProviderFactory, true ) {

        }
    }
}
