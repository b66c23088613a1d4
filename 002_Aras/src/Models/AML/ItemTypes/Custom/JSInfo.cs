/*
 * Maps a js_info element, with one child element per property. The validation attributes apply
 * only when a DataAnnotations validator runs, and null or empty values pass them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes.Custom
{
    [Serializable]
    [XmlRoot(ElementName = "js_info")]
    public class JSInfo : Item
    {
        [XmlElement("databasehash")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'formId' has invalid value")]
        public string DatabaseHash { get; set; }

        [XmlElement("scripts_url")]
        [Url(ErrorMessage = "Property 'ScriptsUrl' has invalid value")]
        public string ScriptsUrl { get; set; }

        [XmlElement("formId")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'formId' has invalid value")]
        public string FormId { get; set; }

        [XmlElement("itemTypeId")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'mode' has invalid value")]
        public string ItemTypeId { get; set; }

        [XmlElement("itemTypeLastModifiedDate")]
        [RegularExpression(@"^[a-zA-Z0-9](?:[ \.a-zA-Z0-9:/+-]*[a-zA-Z0-9])?$", ErrorMessage = "Property 'mode' has invalid value")]
        public string ItemTypeLastModifiedDate { get; set; }

        [XmlElement("languageCode")]
        [RegularExpression(@"^.*$", ErrorMessage = "Property 'languageCode' has invalid value")]
        public string LanguageCode { get; set; }

        [XmlElement("formLastModifiedDate")]
        [RegularExpression(@"^[a-zA-Z0-9](?:[ \.a-zA-Z0-9:/+-]*[a-zA-Z0-9])?$", ErrorMessage = "Property 'mode' has invalid value")]
        public string FormLastModifiedDate { get; set; }

        [XmlElement("mode")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'mode' has invalid value")]
        public string Mode { get; set; }

        /// <summary>
        /// XmlSerializer reads xs:boolean, which accepts "true", "false", "1" and "0".
        /// </summary>
        [XmlElement("isTemp")]
        public bool IsTemp { get; set; }

        [XmlElement("isLockedByUser")]
        public bool IsLockedByUser { get; set; }

        [XmlElement("browserCode")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'mode' has invalid value")]
        public string BrowserCode { get; set; }
    }
}
