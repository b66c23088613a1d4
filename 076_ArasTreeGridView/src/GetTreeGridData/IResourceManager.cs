/*
 * Looks up resource strings by key, with an overload taking extra parameters.
 */
namespace Aras.TreeGridView.GetTreeGridData
{
    internal interface IResourceManager
    {
        string GetResource(string key);

        string GetResource(string key, params object[] parameters);
    }
}
