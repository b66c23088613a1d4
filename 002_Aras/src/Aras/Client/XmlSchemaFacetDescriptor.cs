/*
 * Immutable pair of a facet kind, such as pattern or maxlength, and its value as written in the
 * schema.
 */
using System;

namespace Aras.Client
{
    sealed class XmlSchemaFacetDescriptor
    {
        public XmlSchemaFacetDescriptor(string type, string value)
        {
            this.Type = type;
            this.Value = value;
        }

        public string Type { get; }
        public string Value { get; }
    }
}
