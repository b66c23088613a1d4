/*
 * Lists the field types of an AML form. The XmlEnum attributes give the exact strings that
 * XmlSerializer reads and writes, often with spaces: RadioButtonList, for example, is written as
 * "radio button list". Only Null has an explicit number; the rest count up from it in declaration
 * order, so inserting a member renumbers every member after it.
 */
using System.Xml.Serialization;

namespace Models.AML.Enums
{
    public enum FieldType
    {
        /// <summary>
        /// Value zero, so an unset FieldType is Null and serializes as "null".
        /// </summary>
        [XmlEnum("null")]
        Null = 0,

        [XmlEnum("text")]
        Text,

        [XmlEnum("password")]
        Password,

        [XmlEnum("textarea")]
        TextArea,

        [XmlEnum("checkbox")]
        CheckBox,

        [XmlEnum("formatted text")]
        FormattedText,

        [XmlEnum("label")]
        Label,

        [XmlEnum("button")]
        Button,

        [XmlEnum("radio button list")]
        RadioButtonList,

        [XmlEnum("dropdown")]
        DropDown,

        [XmlEnum("listbox single select")]
        ListBoxSingleSelect,

        [XmlEnum("listbox multi select")]
        ListBoxMultiSelect,

        [XmlEnum("checkbox list")]
        CheckBoxList,

        [XmlEnum("date")]
        Date,

        [XmlEnum("color")]
        Color,

        [XmlEnum("color list")]
        ColorList,

        [XmlEnum("html")]
        Html,

        [XmlEnum("item")]
        Item,

        [XmlEnum("nested form")]
        NestedForm,

        [XmlEnum("file item")]
        FileItem,

        [XmlEnum("class structure")]
        ClassStructure,

        [XmlEnum("image")]
        Image,

        /// <summary>
        /// The serialized form uses an underscore: "ml_string".
        /// </summary>
        [XmlEnum("ml_string")]
        MLString,

        /// <summary>
        /// The string is the singular "xclass", while the code name is plural.
        /// </summary>
        [XmlEnum("xclass")]
        XClasses,

        [XmlEnum("groupbox")]
        GroupBox,

        [XmlEnum("menubar")]
        MenuBar,

        [XmlEnum("toolbar")]
        ToolBar,

        [XmlEnum("tabbar")]
        TabBar,

        [XmlEnum("tree")]
        Tree,

        [XmlEnum("treegrid")]
        TreeGrid,

        [XmlEnum("grid")]
        Grid,

        [XmlEnum("hidden")]
        Hidden,

        [XmlEnum("radio")]
        Radio
    }
}
