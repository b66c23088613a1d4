/*
 * Three lifetime choices that AddOnAttribute carries alongside its interface type.
 */
namespace Aras.Server.CustomizationsFramework
{
    public enum AddOnLifeTime
    {
        Transient,

        Scoped,

        Singleton
    }
}
