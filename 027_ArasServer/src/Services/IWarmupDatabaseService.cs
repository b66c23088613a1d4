using Aras.Server.Core;
using IPropertyValues = System.Collections.Generic.IDictionary<string, object>;

namespace Aras.Server.Services
{
    /// <summary>
    /// Prepares a named database before it serves requests.
    /// </summary>
    internal interface IWarmupDatabaseService
    {
        /// <summary>
        /// Warms up the database
        /// </summary>
        /// <param name="databaseName">database name to warmup</param>
        /// <param name="dbLockTimeout">DB lock timeout value</param>
        void WarmupDatabase(string databaseName, int dbLockTimeout);
    }
}
