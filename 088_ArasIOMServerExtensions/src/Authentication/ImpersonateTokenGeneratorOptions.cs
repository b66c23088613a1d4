/*
 * Holds the settings that ImpersonateTokenGenerator copies at construction; only Scope has a
 * default, "Innovator", and the others start as null or zero.
 */
using System.Security.Cryptography.X509Certificates;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal class ImpersonateTokenGeneratorOptions
    {
        internal string ServerId { get; set; }
        internal string ClientId { get; set; }
        internal int AccessTokenLifetime { get; set; }
        internal string UserName { get; set; }
        internal string Database { get; set; }
        internal X509Certificate2 Certificate { get; set; }
        internal string Scope { get; set; } = "Innovator";
    }
}
