/*
 * Routes a certificate lifetime status to one of three strategies, each of which brings the
 * current user's identity's signing-certificate notices into line with that status. The dispatcher
 * holds one instance of each strategy, chooses one by status and calls its Handle. The strategies
 * share a base that resolves the target identity from the logged-on user and the expiry date from
 * the signing certificate. Valid removes both notices, pre-expired swaps the expired notice for a
 * pre-expired one, and expired swaps the pre-expired notice for an expired one that does not lapse
 * on its own.
 */
using System;
using Aras.OAuth.TokenValidation;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Services
{
    /// <summary>
    /// Hands a certificate lifetime status to the strategy for it.
    /// </summary>
    internal class CertificateLifetimeStatusChanged : ICertificateLifetimeStatusChanged
    {
        private readonly CertificateValid _valid;
        private readonly CertificatePreExpired _preExpired;
        private readonly CertificateExpired _expired;

        public CertificateLifetimeStatusChanged(CertificateValid valid, CertificatePreExpired preExpired, CertificateExpired expired)
        {
            _valid = valid;
            _preExpired = preExpired;
            _expired = expired;
        }

        public void Handle(CertificateLifetimeStatus status)
        {
            // A status outside the three named values, such as an integer cast to the enum, throws
            // ArgumentOutOfRangeException before any strategy runs, so no notice is touched.
            ICertificateLifetimeStatusChangedStrategy strategy = status switch
            {
                CertificateLifetimeStatus.Valid => _valid,
                CertificateLifetimeStatus.PreExpired => _preExpired,
                CertificateLifetimeStatus.Expired => _expired,
                _ => throw new ArgumentOutOfRangeException(nameof(status)),
            };
            // One strategy handles each call; the dispatcher itself keeps no state between calls.
            strategy.Handle();
        }
    }

    /// <summary>
    /// The notifications of the current user's identity about the signing certificate: each
    /// status keeps the notice that fits it and removes the other.
    /// </summary>
    internal abstract class CertificateLifetimeStatusChangedStrategy : ICertificateLifetimeStatusChangedStrategy
    {
        private readonly TokenValidationOptions _tokenValidationOptions;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IIdentityModule _identityModule;

        protected CertificateLifetimeStatusChangedStrategy(
            TokenValidationOptions tokenValidationOptions,
            ILogonUserInfo logonUserInfo,
            IIdentityModule identityModule,
            CertificatePreExpiredNotifications preExpiredNotifications,
            CertificateExpiredNotifications expiredNotifications)
        {
            _tokenValidationOptions = tokenValidationOptions;
            _logonUserInfo = logonUserInfo;
            _identityModule = identityModule;
            PreExpiredNotifications = preExpiredNotifications;
            ExpiredNotifications = expiredNotifications;
        }

        protected CertificatePreExpiredNotifications PreExpiredNotifications { get; }

        protected CertificateExpiredNotifications ExpiredNotifications { get; }

        /// <summary>
        /// Evaluated anew on every read: the logged-on user's Aras user id is mapped to an identity
        /// id through the identity module. Each Handle stores it in a local so that both notice
        /// calls use one lookup and act on the same identity.
        /// </summary>
        protected string TargetIdentityId => _identityModule.GetIdentityIdByUserId(_logonUserInfo.ArasUserId);

        /// <summary>
        /// The signing certificate's NotAfter, converted to UTC so that every notice carries its
        /// expiry in UTC.
        /// </summary>
        protected DateTime ExpirationDate => _tokenValidationOptions.SigningCertificate.NotAfter.ToUniversalTime();

        public abstract void Handle();
    }

    internal sealed class CertificateValid : CertificateLifetimeStatusChangedStrategy
    {
        public CertificateValid(TokenValidationOptions options, ILogonUserInfo logonUserInfo, IIdentityModule identityModule,
            CertificatePreExpiredNotifications preExpired, CertificateExpiredNotifications expired)
            : base(options, logonUserInfo, identityModule, preExpired, expired)
        {
        }

        public override void Handle()
        {
            var identityId = TargetIdentityId;
            // A valid certificate needs no notice, so both kinds are removed for the identity.
            PreExpiredNotifications.Delete(identityId);
            ExpiredNotifications.Delete(identityId);
        }
    }

    internal sealed class CertificatePreExpired : CertificateLifetimeStatusChangedStrategy
    {
        public CertificatePreExpired(TokenValidationOptions options, ILogonUserInfo logonUserInfo, IIdentityModule identityModule,
            CertificatePreExpiredNotifications preExpired, CertificateExpiredNotifications expired)
            : base(options, logonUserInfo, identityModule, preExpired, expired)
        {
        }

        public override void Handle()
        {
            var identityId = TargetIdentityId;
            // The expired notice is removed first, so the identity never holds both kinds once
            // this returns.
            ExpiredNotifications.Delete(identityId);
            PreExpiredNotifications.Create(identityId, ExpirationDate);
        }
    }

    internal sealed class CertificateExpired : CertificateLifetimeStatusChangedStrategy
    {
        public CertificateExpired(TokenValidationOptions options, ILogonUserInfo logonUserInfo, IIdentityModule identityModule,
            CertificatePreExpiredNotifications preExpired, CertificateExpiredNotifications expired)
            : base(options, logonUserInfo, identityModule, preExpired, expired)
        {
        }

        public override void Handle()
        {
            var identityId = TargetIdentityId;
            // The pre-expired notice is dropped because the expired one replaces it.
            PreExpiredNotifications.Delete(identityId);
            // The expired notice stays until the certificate is replaced.
            ExpiredNotifications.Create(identityId, ExpirationDate, shouldExpire: false);
        }
    }
}
