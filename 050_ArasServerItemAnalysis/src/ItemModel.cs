using System.Xml;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Item under analysis together with its database model.
    /// </summary>
    internal class ItemModel
    {
        /// <summary>
        /// Item is the XML element of the definition; DatabaseModel may be Empty when no table is
        /// known.
        /// </summary>
        public ItemModel(XmlElement item, ItemDatabaseModel databaseModel)
        {
            Item = item;
            DatabaseModel = databaseModel;
        }

        public ItemDatabaseModel DatabaseModel { get; }

        public XmlElement Item { get; }
    }
}
