/*
 * Describes one property's database column: its name, whether it holds a translation, and an
 * optional data type that stays null when the caller does not pass one.
 */
using Aras.Server.Core;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Database column model of an item property.
    /// </summary>
    internal class PropertyDatabaseModel
    {
        public PropertyDatabaseModel(string columnName, bool isTranslation, InnovatorDataType? dataType = null)
        {
            ColumnName = columnName;
            IsTranslation = isTranslation;
            DataType = dataType;
        }

        public string ColumnName { get; }

        public InnovatorDataType? DataType { get; }

        public bool IsTranslation { get; }
    }
}
