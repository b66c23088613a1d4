/*
 * Declares a lookup of a scope's builder method id by scope id.
 */
namespace Aras.Server.EffectivityServices
{
    internal interface ICacheEffectivityServices
    {
        string GetEffsScopeBuilderMethodIdByScopeId(string effsScopeId);
    }
}
