/*
 * Stores an identity list, passed as one string, in the database.
 */
namespace Aras.Server.Core.Application.IdentityList
{
    internal interface ISetIdentityListDb
    {
        void SetIdentityList(string identitiesList);
    }
}
