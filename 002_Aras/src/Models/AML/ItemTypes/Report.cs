/*
 * Maps an Item element for a report. The description is a nullable field, and the method is a
 * reference that can carry a nested Method item; the other elements are plain strings.
 */
using System;
using System.Xml.Serialization;
using Models.AML.Fields;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class Report : Item
    {
        [XmlElement("description")]
        public NullableField Description { get; set; }
        [XmlElement("location")]
        public string Location { get; set; }
        [XmlElement("method")]
        public ItemField<Method> Method { get; set; }
        [XmlElement("report_query")]
        public string ReportQuery { get; set; }
        [XmlElement("target")]
        public string Target { get; set; }
        [XmlElement("xsl_stylesheet")]
        public string XslStyleSheet { get; set; }
    }
}
