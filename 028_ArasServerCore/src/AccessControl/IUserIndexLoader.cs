/*
 * Reads a map from user id to integer index from the database.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal interface IUserIndexLoader
    {
        Dictionary<string, int> GetUserMappingFromDb();
    }
}
