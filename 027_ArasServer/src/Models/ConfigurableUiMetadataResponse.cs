namespace Aras.Server.Models
{
    using System.Xml;

    /// <summary>
    /// Represents a raw response of Configurable UI related methods.
    /// </summary>
    internal class ConfigurableUiMetadataResponse : IMetadataResponse
    {
        /// <summary>
        /// When true, the response holds one result per item type and is converted into an object
        /// keyed by item type id.
        /// </summary>
        public bool AggregateResponse { get; set; }

        public XmlDocument Response { get; set; }
    }
}
