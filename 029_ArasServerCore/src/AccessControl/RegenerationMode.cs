/*
 * Two regeneration modes: Force is 0 and the default, Optimized is 1.
 */
namespace Aras.Server.Core.AccessControl
{
    internal enum RegenerationMode
    {
        Force,
        Optimized
    }
}
