/*
 * Parsed counterpart of the form post: each posted string is held here in object form, such as the
 * form item, the item type, item lists and key-value lookups.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;

namespace Models
{
    // hidden property on rest is mustn't set or consumed from rest side
    public class FormRenderModel
    {
        public Form FormInfo { get; set; }

        public JSInfo JSInfo { get; set; }

        public List<Language> AllLanguages { get; set; }

        public ItemType ItemTypeInfo { get; set; }

        public List<Item> ListInfo { get; set; }

        public List<Item> FilterListInfo { get; set; }

        public Dictionary<string, Property> ForeignInfo { get; set; }

        public Dictionary<string, string> ResourceInfo { get; set; }
    }
}
