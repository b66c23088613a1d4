namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// What happens to the bound item when its element is deleted; members are named by the values stored in item_delete_behavior
    /// (none of them is named by the code that reads it).
    /// </summary>
    internal enum ItemDeleteBehavior
    {
    }
}
