namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

/// <summary>
/// The version argument of a request that names no web service (such as $token): no web
/// service, and so no data id, is looked up for it.
/// </summary>
internal static class CwsDataIdRequestRule
{
    internal const int NotRequiredId = 0;
}
