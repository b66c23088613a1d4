/*
 * Describes one control placed on an AML form: its type, position, size, font, text and list
 * settings, serialized by XmlSerializer as an element named Item. Most layout values are
 * NullableField objects that the constructor presets as null. Font, label-position and sort-order
 * values stay plain strings and the flags stay bools, so absent elements leave those null or
 * false. The field_type text is parsed into the FieldType enum, whose XML name GetFieldTypeName in
 * SerializeUtils returns.
 */
using Models.AML.Enums;
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Field : Item
    {
        /// <summary>
        /// XmlSerializer calls this before reading any element, so every NullableField or
        /// LocalizeField preset here stays flagged IsNull unless the XML carries that element.
        /// Serializing a fresh Field therefore writes these elements rather than dropping them as
        /// null references.
        /// </summary>
        public Field() : base()
        {
            // Label is inherited from Item, whose constructor leaves it null; this preset applies
            // only to Field.
            Label = new LocalizeField { IsNull = true };
            Legend = new LocalizeField { IsNull = true };
            BGColor = new NullableField { IsNull = true };
            BorderWidth = new NullableField { IsNull = true };
            ClipOverflow = new NullableField { IsNull = true };
            ClipRectangle = new NullableField { IsNull = true };
            Container = new NullableField { IsNull = true };
            DefaultValue = new NullableField { IsNull = true };
            DisplayLength = new NullableField { IsNull = true };
            XClassFieldWidth = new NullableField { IsNull = true };
            Height = new NullableField { IsNull = true };
            HtmlCode = new NullableField { IsNull = true };
            ListBoxSize = new NullableField { IsNull = true };
            Orientation = new NullableField { IsNull = true };
            Positioning = new NullableField { IsNull = true };
            PropertyTypeId = new NullableField { IsNull = true };
            TabIndex = new NullableField { IsNull = true };
            TextAlign = new NullableField { IsNull = true };
            TextAreaCols = new NullableField { IsNull = true };
            TextAreaRows = new NullableField { IsNull = true };
            XClassTextWidth = new NullableField { IsNull = true };
            Width = new NullableField { IsNull = true };
            X = new NullableField { IsNull = true };
            Y = new NullableField { IsNull = true };
            ZIndex = new NullableField { IsNull = true };
        }

        [XmlElement("bg_color")]
        public NullableField BGColor { get; set; }

        [XmlElement("border_width")]
        public NullableField BorderWidth { get; set; }

        [XmlElement("clip_overflow")]
        public NullableField ClipOverflow { get; set; }

        [XmlElement("clip_rectangle")]
        public NullableField ClipRectangle { get; set; }

        [XmlElement("container")]
        public NullableField Container { get; set; }

        [XmlElement("default_value")]
        public NullableField DefaultValue { get; set; }

        [XmlElement("display_length")]
        public NullableField DisplayLength { get; set; }

        /// <summary>
        /// Plain string with no preset: a missing display_length_unit stays null and is omitted
        /// when serializing.
        /// </summary>
        [XmlElement("display_length_unit")]
        public string DisplayLengthUnit { get; set; }

        /// <summary>
        /// Deserialization matches the element text against FieldType member names or their XmlEnum
        /// names and throws on text that matches neither; a missing element leaves the enum's zero
        /// value.
        /// </summary>
        [XmlElement("field_type")]
        public FieldType FieldType { get; set; }

        [XmlElement("xclass_field_width")]
        public NullableField XClassFieldWidth { get; set; }

        [XmlElement("font_color")]
        public string FontColor { get; set; }

        [XmlElement("font_family")]
        public string FontFamily { get; set; }

        [XmlElement("font_size")]
        public string FontSize { get; set; }

        [XmlElement("font_weight")]
        public string FontWeight { get; set; }

        [XmlElement("height")]
        public NullableField Height { get; set; }

        [XmlElement("html_code")]
        public NullableField HtmlCode { get; set; }

        /// <summary>
        /// Bool elements accept xs:boolean text such as true, false, 1 or 0; a missing element
        /// leaves false, so a Field read without is_visible has IsVisible false.
        /// </summary>
        [XmlElement("is_disabled")]
        public bool IsDisabled { get; set; }

        [XmlElement("is_visible")]
        public bool IsVisible { get; set; }

        [XmlElement("label_position")]
        public string LabelPosition { get; set; }

        [XmlElement("legend")]
        public LocalizeField Legend { get; set; }

        [XmlElement("list_no_blank")]
        public bool ListNoBlank { get; set; }

        [XmlElement("listbox_size")]
        public NullableField ListBoxSize { get; set; }

        [XmlElement("orientation")]
        public NullableField Orientation { get; set; }

        [XmlElement("positioning")]
        public NullableField Positioning { get; set; }

        [XmlElement("propertytype_id")]
        public NullableField PropertyTypeId { get; set; }

        /// <summary>
        /// Kept as a string, unlike the int sort_order in FieldEvent, so any text is accepted
        /// without parsing.
        /// </summary>
        [XmlElement("sort_order")]
        public string SortOrder { get; set; }

        [XmlElement("show_help")]
        public bool ShowHelp { get; set; }

        [XmlElement("tab_index")]
        public NullableField TabIndex { get; set; }

        [XmlElement("tab_stop")]
        public bool TabStop { get; set; }

        [XmlElement("text_align")]
        public NullableField TextAlign { get; set; }

        [XmlElement("textarea_cols")]
        public NullableField TextAreaCols { get; set; }

        [XmlElement("textarea_rows")]
        public NullableField TextAreaRows { get; set; }

        [XmlElement("xclass_text_width")]
        public NullableField XClassTextWidth { get; set; }

        [XmlElement("width")]
        public NullableField Width { get; set; }

        [XmlElement("x")]
        public NullableField X { get; set; }

        [XmlElement("y")]
        public NullableField Y { get; set; }

        [XmlElement("z_index")]
        public NullableField ZIndex { get; set; }
    }
}
