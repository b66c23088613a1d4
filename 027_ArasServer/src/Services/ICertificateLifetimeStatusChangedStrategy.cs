/*
 * A parameterless action run when the certificate lifetime status changes.
 */
using Aras.Server.Core;

namespace Aras.Server.Services
{
    internal interface ICertificateLifetimeStatusChangedStrategy
    {
        void Handle();
    }
}
