/*
 * Kinds of change an ItemChange reports; None is the default.
 */
namespace Aras.DerivedRelationships.Api.Enums
{
    public enum Action
    {
        None,
        Add,
        Update,
        Delete
    }
}
