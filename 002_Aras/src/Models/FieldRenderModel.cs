/*
 * Holds the parsed objects needed to render one form field: the field, its property and item type,
 * lookup lists, foreign properties, resources and browser details. Only Mode carries a validation
 * rule.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Models.AML.ItemTypes;
using Models.AML.Enums;
using Models.Helpers;
using Models.AML.ItemTypes.Custom;

namespace Models
{
    // hidden property on rest is mustn't set or consumed from rest side
    public class FieldRenderModel
    {
        public FieldType FieldType { get; set; }

        public Field FieldNode { get; set; }

        public Property PropertyNode { get; set; }

        public ItemType ItemTypeNode { get; set; }

        public List<Language> AllLanguages { get; set; }

        public List<Item> ListNode { get; set; }

        public List<Item> FilterListNode { get; set; }

        public Dictionary<string, Property> ForeignPropertyNode { get; set; }

        public Dictionary<string, string> ResourceNode { get; set; }

        /// <summary>
        /// Letters, digits and underscores only; an empty value matches.
        /// </summary>
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'Mode' has invalid value")]
        public string Mode { get; set; }

        public bool IsMLString { get; set; }

        public BrowserType BrowserType { get; set; }

        public string FormBodyBGColor { get; set; }
    }
}
