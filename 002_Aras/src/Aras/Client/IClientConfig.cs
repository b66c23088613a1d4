/*
 * Reads named operating parameters, with or without a fallback value, and exposes switches for
 * loading TypeScript methods from disk and for caching.
 */
using Microsoft.Extensions.Configuration;
namespace Aras.Client
{
    public interface IClientConfig
    {
        object GetOperatingParameter(string parameterName);
        object GetOperatingParameter(string parameterName, object defaultValue);
        bool NeedToGetTypeScriptMethodsFromFileSystem { get; }
        bool CachingIsDisabled { get; }
    }
}
