using System;

namespace Aras.Server.Core
{
    /// <summary>The last change of one metadata item, which the client compares with its own copy.</summary>
    [Serializable]
    public class MetaDataDate
    {
        public string Id { get; set; }

        public DateTime ModifiedOn { get; set; }
    }
}
