/*
 * Byte-backed two-value enum: Granted is 0 and the default, Revoked is 1.
 */
namespace Aras.Server.Security 
{
    public enum IdentityGrant : byte
    {
        Granted, 
        Revoked
    }
}
