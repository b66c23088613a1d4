using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Drops entries of one cache segment, here and on the other server nodes.</summary>
    public interface ICacheInvalidationBroker
    {
        /// <summary>Drops the entries that depend on any of the ids.</summary>
        void Invalidate(string typeName, List<string> idlist);

        /// <summary>Drops the whole segment.</summary>
        void Invalidate();
    }
}
