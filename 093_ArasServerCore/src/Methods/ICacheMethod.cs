namespace Aras.Server.Core
{
    /// <summary>Server methods (Method items) by name or id, through the server cache.</summary>
    public interface ICacheMethod
    {
        /// <summary>The id of the named method; null or empty when no method has that name.</summary>
        string GetMethodIdByName(string method_name);

        CacheMethodInfo GetMethodInfo(string methodId);
    }
}
