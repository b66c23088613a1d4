/*
 * Distinguishes a child reference from a join reference between items.
 */
namespace Aras.TreeGridView.Model
{
    public enum ReferenceType
    {
        Child,

        Join
    }
}
