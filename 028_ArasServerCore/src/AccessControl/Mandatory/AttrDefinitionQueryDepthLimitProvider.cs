/*
 * Returns the query depth limit as a string, taken from the cached variable ac_QueryDepthLimit and
 * falling back to "2".
 */
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class AttrDefinitionQueryDepthLimitProvider : IAttrDefinitionQueryDepthLimitProvider
{
    private readonly ICacheInnovatorVariables _cacheVariables;
    private const string NotSetQueryDepth = "-1";
    private const string MaxQueryDefaultLimit = "2";

    public AttrDefinitionQueryDepthLimitProvider(ICacheInnovatorVariables cacheVariables)
    {
        _cacheVariables = cacheVariables;
    }

    public string GetQueryDepthLimit()
    {
        VarInfo varModelQueryDepth = _cacheVariables.GetVarInfo("ac_QueryDepthLimit", null);

        // The null-conditional covers a missing variable, and "-1" means not set; a value of "5"
        // is returned unchanged, while "-1", empty or missing gives "2".
        if (!string.IsNullOrEmpty(varModelQueryDepth?.Value) && varModelQueryDepth.Value != NotSetQueryDepth)
        {
            return varModelQueryDepth.Value;
        }

        return MaxQueryDefaultLimit;
    }
}
