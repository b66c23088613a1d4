/*
 * Empty request passed to GetConfigurationQuery.Ask, which needs no inputs.
 */
namespace Aras.Server.Core.Application.IdentityList.Configuration
{
    internal class Request
    {
    }
}
