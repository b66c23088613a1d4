using System.Collections.Generic;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// Return list of managers of suppressions rule files.
    /// </summary>
    internal abstract class SuppressionContentManagerProvider
    {
        /// <summary>
        /// Each manager supplies the content of one suppression source.
        /// </summary>
        public abstract IEnumerable<ISuppressionContentManager> GetSuppressionManagers();
    }
}
