namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// Gives the configured depth limit of attribute definition queries, as it is stored.
    /// </summary>
    internal interface IAttrDefinitionQueryDepthLimitProvider
    {
        string GetQueryDepthLimit();
    }
}
