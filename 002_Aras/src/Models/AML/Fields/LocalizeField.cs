/*
 * Adds a language attribute to a nullable field. Its namespace is the XML namespace, so it is read
 * and written as xml:lang.
 */
using System;
using System.Xml.Serialization;

namespace Models.AML.Fields
{
    [Serializable]
    public class LocalizeField : NullableField
    {
        [XmlAttribute("lang", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Lang { get; set; }
    }
}
