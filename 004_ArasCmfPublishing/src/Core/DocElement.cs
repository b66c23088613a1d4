/*
 * Describes a document element type: its properties, parent, group, sort order, visibility, icon
 * and whether it is additional, plus child types that are added to the children list in place.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Cmf.Publishing.Core
{
    internal class DocElement
    {
        public DocElement()
        {
            this.children = new List<DocElement>();
        }

        public List<string> propertyIds { get; set; }
        public string name { get; set; }
        public string id { get; set; }
        public List<DocElementProperty> properties { get; set; }
        public string parentId { get; set; }
        public int sortOrder { get; set; }
        public bool isAdditional { get; set; }
        public List<DocElement> children { get; }
        public bool visible { get; set; }
        public string iconPath { get; set; }
        public string groupId { get; set; }
        public List<string> groupPropertyIds { get; set; }

        /// <summary>
        /// Keeps the children whose visible flag is set, in their existing order. It returns a new
        /// list on each call, so changing the result leaves children untouched.
        /// </summary>
        public List<DocElement> getVisibleChildren()
        {
            return this.children.Where(element => element.visible).ToList();
        }

        public bool hasVisibleChildren()
        {
            return this.children.Any(element => element.visible);
        }
    }
}
