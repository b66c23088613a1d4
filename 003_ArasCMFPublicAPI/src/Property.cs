/*
 * Gives typed access to a Property relationship item whose source is an ItemType. Each property
 * reads or writes one field of the wrapped Item, and an absent field reads as an empty string.
 */
using System.Globalization;
using Aras.IOM;

namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// A convenient wrapper for the "Property" type Item to make its usage easier.
    /// </summary>
    internal class Property : RelationshipItemContext<ItemType>
    {
        public Property() : base("Property")
        {
        }

        public string Name
        {
            get => Item.getProperty("name", string.Empty);
            set => Item.setProperty("name", value);
        }

        public string Label
        {
            get => Item.getProperty("label", string.Empty);
            set => Item.setProperty("label", value);
        }

        public string DataType
        {
            get => Item.getProperty("data_type", string.Empty);
            set => Item.setProperty("data_type", value);
        }

        /// <summary>
        /// An empty or absent stored_length reads as null. Otherwise it is parsed with the
        /// invariant culture, so "128" gives 128 and a non-numeric value throws FormatException.
        /// Setting null clears the field.
        /// </summary>
        public int? StoredLength
        {
            get
            {
                var propertyValue = Item.getProperty("stored_length", string.Empty);
                return string.IsNullOrEmpty(propertyValue) ? null : (int?)int.Parse(propertyValue, CultureInfo.InvariantCulture);
            }

            set
            {
                Item.setProperty("stored_length", value.HasValue ? value.ToString() : null);
            }
        }

        public string DataSource
        {
            get => Item.getProperty("data_source", string.Empty);
            set => Item.setProperty("data_source", value);
        }

        /// <summary>
        /// Converted through MethodUtils in both directions, like IsUnique below.
        /// </summary>
        public bool IsRequired
        {
            get => MethodUtils.String2Bool(Item.getProperty("is_required", string.Empty));
            set => Item.setProperty("is_required", MethodUtils.Bool2String(value));
        }

        /// <summary>
        /// Backed by the is_keyed field.
        /// </summary>
        public bool IsUnique
        {
            get => MethodUtils.String2Bool(Item.getProperty("is_keyed", string.Empty));
            set => Item.setProperty("is_keyed", MethodUtils.Bool2String(value));
        }

        public string DefaultValue
        {
            get => Item.getProperty("default_value", string.Empty);
            set => Item.setProperty("default_value", value);
        }

        public string ItemBehavior
        {
            get => Item.getProperty("item_behavior", string.Empty);
            set => Item.setProperty("item_behavior", value);
        }

        /// <summary>
        /// Returns the relationship's source, typed as ItemType.
        /// </summary>
        public ItemType ItemType
        {
            get => SourceID;
        }
    }
}
