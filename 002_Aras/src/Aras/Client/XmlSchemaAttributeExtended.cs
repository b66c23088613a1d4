/*
 * Flattens a schema attribute into plain string properties, including its restriction facets as
 * kind and value pairs, so the controller can serialize it to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Aras.Client
{
    class XmlSchemaAttributeExtended
    {
        public XmlSchemaAttributeExtended(XmlSchemaAttribute attr)
        {
            if (attr == null) throw new ArgumentNullException("attr");

            Name = attr.Name;
            // AttributeSchemaType is filled in only when the schema is compiled, so the attribute
            // must come from a compiled schema or these lines fail.
            TokenizedType = attr.AttributeSchemaType.Datatype.TokenizedType;
            // Both are lower-cased names. For example, an xs:string attribute gives "string" from
            // the CLR type name and "string" from its XmlTypeCode.
            ValueType = attr.AttributeSchemaType.Datatype.ValueType.Name.ToLowerInvariant();
            TypeCode = attr.AttributeSchemaType.Datatype.TypeCode.ToString().ToLowerInvariant();
            var restr = attr.AttributeSchemaType.Content as XmlSchemaSimpleTypeRestriction;
            if (restr != null)
            {
                var facets = restr.Facets;
                Restriction = facets.OfType<XmlSchemaFacet>().Select(CreateSchemaDescriptor).ToList();
            }

            // Use is the enum name, such as Required or Optional, and Fixed and Default are null
            // when the schema gives none.
            Use = attr.Use.ToString();
            Fixed = attr.FixedValue;
            Default = attr.DefaultValue;
        }

        private static XmlSchemaFacetDescriptor CreateSchemaDescriptor(XmlSchemaFacet schemaFacet)
        {
            // The facet class name is trimmed to its kind: XmlSchemaMaxLengthFacet becomes
            // "maxlength" and XmlSchemaEnumerationFacet becomes "enumeration".
            string name = schemaFacet.GetType().Name.Replace("XmlSchema", string.Empty, StringComparison.Ordinal).
                Replace("Facet", string.Empty, StringComparison.Ordinal).ToLowerInvariant();
            return new XmlSchemaFacetDescriptor(name, schemaFacet.Value);
        }

        public string Name { get; }
        public XmlTokenizedType TokenizedType { get; }
        public string ValueType { get; }
        public string TypeCode { get; }
        public string Use { get; }
        public string Fixed { get; }
        public string Default { get; }
        public IList<XmlSchemaFacetDescriptor> Restriction { get; }
    }
}
