/*
 * Reason a persist event fires; None is the default.
 */
namespace Aras.DerivedRelationships.Api
{
    public enum PersistenceKind
    {
        None,
        Regular,
        Remediate,
        Activate,
        Deactivate,
        AddSystemTemporary,
        DeleteSystemTemporary
    }
}
