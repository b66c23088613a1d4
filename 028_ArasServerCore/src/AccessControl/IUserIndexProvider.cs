/*
 * Returns a user's integer index by id as a nullable value.
 */
namespace Aras.Server.Core.AccessControl
{
    internal interface IUserIndexProvider
    {
        int? GetUserIndexById(string userId);
    }
}
