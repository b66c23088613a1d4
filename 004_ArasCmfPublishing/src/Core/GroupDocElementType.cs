/*
 * Groups element types under one id with a sort order and shared property ids; both lists start
 * empty and can only be filled in place.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class GroupDocElementType
    {
        public GroupDocElementType()
        {
            this.children = new List<DocElement>();
            this.propertyIds = new List<string>();
        }

        public string id { get; set; }
        public List<DocElement> children { get; }
        public int sortOrder { get; set; }
        public List<string> propertyIds { get; }
    }
}
