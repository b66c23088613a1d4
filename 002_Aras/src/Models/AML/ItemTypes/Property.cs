/*
 * Describes one property of an AML ItemType: data type and source, storage size and precision,
 * range, pattern, default, help text, grid display and a set of flags, mapped by XmlSerializer
 * under the root element Item. The constructor gives every NullableField, LocalizeField and
 * ItemField property it declares an object before deserialization. Elements absent from the XML
 * therefore leave NullableField and LocalizeField values flagged IsNull, while strings stay null
 * and flags stay false.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Property : Item
    {
        /// <summary>
        /// Runs after the base constructor, which presets Css and an empty Relationships list but
        /// leaves the inherited Label null here.
        /// </summary>
        public Property() : base()
        {
            CategoryBy = new NullableField { IsNull = true };
            ClassPath = new NullableField { IsNull = true };
            ColumnWidth = new NullableField { IsNull = true };
            // Unlike its neighbours, DataSource gets a plain ItemField<Item> with no IsNull flag,
            // so an absent data_source element leaves that default object in place.
            DataSource = new ItemField<Item>();
            DefaultSearch = new NullableField { IsNull = true };
            // DefaultValue and HelpTooltip use LocalizeField, the same type as Label, while the
            // other optional values use NullableField.
            DefaultValue = new LocalizeField { IsNull = true };
            ForeignProperty = new NullableField { IsNull = true };
            HelpText = new NullableField { IsNull = true };
            HelpTooltip = new LocalizeField { IsNull = true };
            ItemBehavior = new NullableField { IsNull = true };
            KeyedNameOrder = new NullableField { IsNull = true };
            MaxRange = new NullableField { IsNull = true };
            MinRange = new NullableField { IsNull = true };
            OrderBy = new NullableField { IsNull = true };
            Pattern = new NullableField { IsNull = true };
            Prec = new NullableField { IsNull = true };
            Scale = new NullableField { IsNull = true };
            SortOrder = new NullableField { IsNull = true };
            StoredLength = new NullableField { IsNull = true };
        }

        [XmlElement("category_by")]
        public NullableField CategoryBy { get; set; }

        [XmlElement("class_path")]
        public NullableField ClassPath { get; set; }

        [XmlElement("column_alignment")]
        public string ColumnAlignment { get; set; }

        [XmlElement("column_width")]
        public NullableField ColumnWidth { get; set; }

        [XmlElement("data_source")]
        public ItemField<Item> DataSource { get; set; }

        /// <summary>
        /// Plain string with no preset, so a missing data_type stays null.
        /// </summary>
        [XmlElement("data_type")]
        public string DataType { get; set; }

        [XmlElement("default_search")]
        public NullableField DefaultSearch { get; set; }

        [XmlElement("default_value")]
        public LocalizeField DefaultValue { get; set; }

        [XmlElement("foreign_property")]
        public NullableField ForeignProperty { get; set; }

        [XmlElement("help_text")]
        public NullableField HelpText { get; set; }

        [XmlElement("help_tooltip")]
        public LocalizeField HelpTooltip { get; set; }

        /// <summary>
        /// Each bool element reads xs:boolean text; a missing is_required, for example, leaves the
        /// property not required.
        /// </summary>
        [XmlElement("is_federated")]
        public bool IsFederated { get; set; }

        [XmlElement("is_hidden")]
        public bool IsHidden { get; set; }

        [XmlElement("is_hidden2")]
        public bool IsHidden2 { get; set; }

        [XmlElement("is_indexed")]
        public bool IsIndexed { get; set; }

        [XmlElement("is_keyed")]
        public bool IsKeyed { get; set; }

        [XmlElement("is_multi_valued")]
        public bool IsMultiValued { get; set; }

        [XmlElement("is_required")]
        public bool IsRequired { get; set; }

        [XmlElement("item_behavior")]
        public NullableField ItemBehavior { get; set; }

        [XmlElement("keyed_name_order")]
        public NullableField KeyedNameOrder { get; set; }

        [XmlElement("max_range")]
        public NullableField MaxRange { get; set; }

        [XmlElement("min_range")]
        public NullableField MinRange { get; set; }

        [XmlElement("order_by")]
        public NullableField OrderBy { get; set; }

        [XmlElement("pattern")]
        public NullableField Pattern { get; set; }

        [XmlElement("prec")]
        public NullableField Prec { get; set; }

        [XmlElement("range_inclusive")]
        public bool RangeInclusive { get; set; }

        [XmlElement("readonly")]
        public bool ReadOnly { get; set; }

        [XmlElement("scale")]
        public NullableField Scale { get; set; }

        /// <summary>
        /// Here sort_order is a NullableField, whereas ItemReport keeps it as a string and
        /// FieldEvent as an int.
        /// </summary>
        [XmlElement("sort_order")]
        public NullableField SortOrder { get; set; }

        [XmlElement("stored_length")]
        public NullableField StoredLength { get; set; }
    }
}
