namespace Aras.Server.Core.Application.IdentityList
{
    /// <summary>
    /// Stores identity lists in the database and holds the id of the current one.
    /// </summary>
    internal interface IIdentityListDbContainer
    {
        string CurrentIdentityListId { get; }

        void SetIdentityList(string identitiesList);

        string GetIdentityListId(string identitiesList);
    }
}
