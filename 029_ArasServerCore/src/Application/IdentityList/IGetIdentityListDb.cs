/*
 * Gives the current identity list id and resolves an identities list string to its id.
 */
namespace Aras.Server.Core.Application.IdentityList
{
    internal interface IGetIdentityListDb
    {
        string CurrentIdentityListId { get; }
        string GetIdentityListId(string identitiesList);
    }
}
