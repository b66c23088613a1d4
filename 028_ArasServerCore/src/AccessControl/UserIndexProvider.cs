/*
 * Caches the user-id-to-index map and reloads the whole map from the loader whenever a requested
 * id is missing, so every miss triggers a fresh load, including the loader's server method call.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal class UserIndexProvider : IUserIndexProvider
    {
        private Dictionary<string, int> _userIdIndexCollection;
        private readonly IUserIndexLoader _loader;

        public UserIndexProvider(IUserIndexLoader loader)
        {
            _loader = loader;
        }

        public int? GetUserIndexById(string userId)
        {
            if (userId == null)
            {
                throw new ArgumentNullException(nameof(userId));
            }

            if (_userIdIndexCollection == null || !_userIdIndexCollection.ContainsKey(userId))
            {
                _userIdIndexCollection = _loader.GetUserMappingFromDb();
            }

            if (!_userIdIndexCollection.TryGetValue(userId, out var userIndex))
            {
                // An id still absent after the reload returns null.
                return null;
            }

            return userIndex;
        }
    }
}
