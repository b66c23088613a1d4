/*
 * Reacts to a certificate lifetime status such as PreExpired or Expired.
 */
namespace Aras.Server.Services
{
    internal interface ICertificateLifetimeStatusChanged
    {
        void Handle(CertificateLifetimeStatus status);
    }
}
