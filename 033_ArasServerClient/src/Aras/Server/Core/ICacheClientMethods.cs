namespace Aras.Server.Core;

/// <summary>
/// Caches select query for client methods.
/// </summary>
internal interface ICacheClientMethods
{
    /// <summary>
    /// Gets one client method by id.
    /// </summary>
    ClientMethodInfo GetClientMethod(string id);
    ClientMethodsList GetClientMethods();
}
