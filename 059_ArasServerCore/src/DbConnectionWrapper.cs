using System;

namespace Aras.Server.Core
{
    /// <summary>A connection of its own, outside the request's transaction, closed on Dispose.</summary>
    internal sealed class DbConnectionWrapper : IDisposable
    {
        internal DbConnectionWrapper(IDatabase database)
        {
            Connection = database.GetDatabaseOrThrowException(DatabaseGetType.Clone);
        }

        internal InnovatorDatabase Connection { get; }

        public void Dispose() => Connection.Dispose();
    }
}
