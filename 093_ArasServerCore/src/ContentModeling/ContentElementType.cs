using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>One element type of a content type (a cmf_ElementType row), as the content type cache holds it.</summary>
    [Serializable]
    public class ContentElementType
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>The parent element type's id; empty for a root element type.</summary>
        public string ParentId { get; set; }

        public List<ContentElementPropertyType> ContentElementPropertyTypes { get; } = new List<ContentElementPropertyType>();

        public List<ContentElementBindingType> ContentElementBindingTypes { get; } = new List<ContentElementBindingType>();
    }

    /// <summary>A property type of an element type (a cmf_PropertyType row).</summary>
    [Serializable]
    public class ContentElementPropertyType
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>The binding of an element type to items of a reference type (a cmf_ElementBinding row).</summary>
    [Serializable]
    public class ContentElementBindingType
    {
        public string Id { get; set; }

        public string ReferenceTypeId { get; set; }

        public bool ReferenceRequired { get; set; }

        public List<ContentElementPropertyBindingType> ContentElementPropertyBindingTypes { get; } = new List<ContentElementPropertyBindingType>();

        public ItemTypeInfo GetReferenceType(ICacheItemType cacheItemType) => cacheItemType.GetItemType(CriteriaType.Id, ReferenceTypeId);
    }

    /// <summary>The binding of a property type to a property of the reference type (a cmf_PropertyBinding row).</summary>
    [Serializable]
    public class ContentElementPropertyBindingType
    {
        public string PropertyId { get; set; }

        public string ReferenceTypePropertyId { get; set; }

        public bool ReadOnly { get; set; }
    }
}
