namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// An item attribute SQL generator whose SQL also selects the user id and the item id.
    /// </summary>
    internal interface IUserIdItemIdItemAttributeSqlGenerator : IItemAttributeSqlGenerator
    {
    }
}
