/*
 * Maps an element that carries an is_null attribute, with its text content stored in Value.
 */
using System;
using System.Xml.Serialization;

namespace Models.AML.Fields
{
    [Serializable]
    public class NullableField
    {
        [XmlAttribute("is_null")]
        public bool IsNull { get; set; }
        [XmlText]
        public string Value { get; set; }

        public override string ToString()
        {
            // IsNull wins: the result is an empty string even when Value holds text.
            return IsNull ? string.Empty : Value;
        }
    }
}
