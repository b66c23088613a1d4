/*
 * XML-serializable model whose scripts_url, mode, isTemp and isLockedByUser attributes map to its
 * four properties; the boolean attributes must hold XML boolean text such as true or 0.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace FormDeserialize.Model.Fields
{
    [Serializable]
    public class InfoField
    {
        [XmlAttribute("scripts_url")]
        public string ScriptsUrl { get; set; }
        [XmlAttribute("mode")]
        public string Mode { get; set; }
        [XmlAttribute("isTemp")]
        public bool IsTemp { get; set; }
        [XmlAttribute("isLockedByUser")]
        public bool IsLockedByUser { get; set; }
    }
}
