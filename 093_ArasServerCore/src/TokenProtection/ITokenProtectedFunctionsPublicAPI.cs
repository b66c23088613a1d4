namespace Aras.Server.Core
{
    /// <summary>
    /// The token that lets a query call the token-protected SQL functions.
    /// </summary>
    public interface ITokenProtectedFunctionsPublicAPI
    {
        string FunctionProtectionToken { get; }
    }
}
