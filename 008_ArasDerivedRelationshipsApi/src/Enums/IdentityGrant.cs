/*
 * Grant state per identity in ItemChange; default is None.
 */
namespace Aras.DerivedRelationships.Api.Enums
{
    public enum IdentityGrant
    {
        None,
        Granted,
        Revoked
    }
}
