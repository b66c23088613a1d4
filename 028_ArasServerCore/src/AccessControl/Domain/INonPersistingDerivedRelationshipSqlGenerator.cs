namespace Aras.Server.Core.AccessControl.Domain
{
    /// <summary>
    /// Builds the SQL that finds the pairs of a derived relationship that is not stored.
    /// </summary>
    internal interface INonPersistingDerivedRelationshipSqlGenerator
    {
        string GenerateSql(DerivedRelationshipInfo derivedRelationshipInfo);
    }
}
