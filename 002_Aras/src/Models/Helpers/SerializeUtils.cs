using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Models.Helpers
{
    /// <summary>
    /// Utils for xml serialization and deserialization.
    /// </summary>
    public static class SerializeUtils
    {
        /// <summary>
        /// Deserializes a string into an object of type T.
        /// </summary>
        public static T GetItemFromAml<T>(string aml)
        {
            // XmlSerializer construction for a type is costly, and this runs on every call.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader sr = new StringReader(aml))
            using (XmlTextReader xtr = new XmlTextReader(sr))
            {
                // Significant keeps only whitespace that is meaningful inside mixed content, so
                // indentation between elements is dropped.
                xtr.WhitespaceHandling = WhitespaceHandling.Significant;
                xtr.Normalization = true;
                // With no resolver, external entities and DTD references are never fetched while
                // reading the text.
                xtr.XmlResolver = null;
                // Throws InvalidOperationException when the text is not well-formed or its root
                // does not match T's XmlRoot.
                return (T)serializer.Deserialize(xtr);
            }
        }

        /// <summary>
        /// Obtains the full name of enums that have the XmlEnum attribute.
        /// </summary>
        /// <param name="fieldType">Enum value.</param>
        public static string GetFieldTypeName(AML.Enums.FieldType fieldType)
        {
            // The "G" name is only a single member name for defined values; an undefined or
            // combined value makes GetField return null here.
            FieldInfo field = fieldType.GetType().GetField(fieldType.ToString("G"));
            if (!field.IsDefined(typeof(XmlEnumAttribute), false))
            {
                return fieldType.ToString("G");
            }

            // The attribute is not marked to allow multiples, so the first entry is the only one.
            object[] attrs = field.GetCustomAttributes(typeof(XmlEnumAttribute), false);
            XmlEnumAttribute eAttribute = (XmlEnumAttribute)attrs[0];

            // Returns the name written in the XML, which can differ from the C# member name.
            return eAttribute.Name;
        }
    }
}
