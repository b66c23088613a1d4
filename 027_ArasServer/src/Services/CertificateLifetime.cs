using Aras.OAuth.Configuration;
using Aras.OAuth.Configuration.Configurations;
using Aras.OAuth.Configuration.Extensions;
using Aras.Server.Core;

namespace Aras.Server.Services
{
    /// <summary>
    /// Values start at 1, so default(CertificateLifetimeStatus) is not a defined member.
    /// </summary>
    internal enum CertificateLifetimeStatus
    {
        Valid = 1,
        PreExpired = 2,
        Expired = 3,
    }

    internal interface ICertificateLifetime
    {
        /// <summary>
        /// A null result means no status was determined, which is distinct from any of the three
        /// values.
        /// </summary>
        CertificateLifetimeStatus? Validate();
    }
}
