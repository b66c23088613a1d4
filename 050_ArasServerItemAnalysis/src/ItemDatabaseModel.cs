/*
 * Describes the table an item maps to and the columns of its properties, with a shared empty
 * instance for items that have none.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Database table model of an item.
    /// </summary>
    internal class ItemDatabaseModel
    {
        public ItemDatabaseModel(string tableName, IReadOnlyCollection<PropertyDatabaseModel> properties)
        {
            TableName = tableName;
            Properties = properties;
        }

        public string TableName { get; }

        public IReadOnlyCollection<PropertyDatabaseModel> Properties { get; }

        public bool IsEmpty
        {
            // Needs both an empty or null table name and no properties; Empty satisfies this, but
            // a model with only a table name does not.
            get { return string.IsNullOrEmpty(TableName) && !Properties.Any(); }
        }

        public static ItemDatabaseModel Empty { get; } =
            new ItemDatabaseModel(string.Empty, Enumerable.Empty<PropertyDatabaseModel>().ToList());
    }
}
