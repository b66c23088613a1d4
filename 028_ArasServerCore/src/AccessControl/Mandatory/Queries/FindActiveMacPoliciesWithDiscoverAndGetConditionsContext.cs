namespace Aras.Server.Core.AccessControl.Mandatory.Queries
{
    /// <summary>
    /// Asks for every active policy with its Discover and Get conditions; it carries no input.
    /// </summary>
    internal class FindActiveMacPoliciesWithDiscoverAndGetConditionsContext
    {
    }
}
