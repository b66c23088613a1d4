/*
 * Base record for processing contexts, holding the web service version and name, its schema
 * definition, the EDM model and the parsed OData URI. All five properties are init-only, so they
 * are fixed once an object initializer or `with` expression has set them. The copy constructor,
 * PrintMembers, GetHashCode and Equals each run the CwsContextBase version first and then cover
 * these five in declared order. The derived contexts chain onto these methods in the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Extensions;
using Microsoft.OData.UriParser;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsProcessingContextBase : CwsContextBase
    {
        public int WebServiceVersion  { get; init; }

        /// <summary>
        /// Left null by the parameterless constructor unless an initializer sets it.
        /// </summary>
        public string WebServiceName { get; init; }

        public SchemaDefinition SchemaDefinition { get; init; }

        public IEdmModel EdmModel { get; init; }

        public ODataUri ODataUri  { get; init; }

        public CwsProcessingContextBase() : base()
        {
        }

        /// <summary>
        /// Used by `with` expressions; the EDM model and OData URI objects are shared with the
        /// original rather than cloned.
        /// </summary>
        protected CwsProcessingContextBase(CwsProcessingContextBase original) : base(original)
        {
            WebServiceVersion = original.WebServiceVersion;
            WebServiceName = original.WebServiceName;
            SchemaDefinition = original.SchemaDefinition;
            EdmModel = original.EdmModel;
            ODataUri = original.ODataUri;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CwsProcessingContextBase");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("WebServiceVersion = ");
            // The int is turned into text here, so version 3 prints as "WebServiceVersion = 3".
            builder.Append(WebServiceVersion.ToString());
            builder.Append(", WebServiceName = ");
            builder.Append((object?)WebServiceName);
            builder.Append(", SchemaDefinition = ");
            builder.Append((object?)SchemaDefinition);
            builder.Append(", EdmModel = ");
            builder.Append((object?)EdmModel);
            builder.Append(", ODataUri = ");
            builder.Append((object?)ODataUri);
            // Returns true unconditionally, which the derived records rely on to always add their
            // ", " separator.
            return true;
        }

        public override int GetHashCode()
        {
            // An int hashes to its own value, so with base hash b and version 3 the first step
            // gives b * -1521134295 + 3, and later steps multiply and add again.
            return (((((((((base.GetHashCode() * -1521134295) + EqualityComparer<int>.Default.GetHashCode(WebServiceVersion)) * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(WebServiceName)) * -1521134295) + EqualityComparer<SchemaDefinition?>.Default.GetHashCode(SchemaDefinition)) * -1521134295) + EqualityComparer<IEdmModel?>.Default.GetHashCode(EdmModel)) * -1521134295) + EqualityComparer<ODataUri?>.Default.GetHashCode(ODataUri);
        }

        public virtual bool Equals(CwsProcessingContextBase? other)
        {
            // The name is compared with ordinal, case-sensitive string equality, so "Parts" and
            // "parts" make contexts unequal.
            return (object)this == other || base.Equals((CwsContextBase?)other) && EqualityComparer<int>.Default.Equals(WebServiceVersion, other.WebServiceVersion) && EqualityComparer<string?>.Default.Equals(WebServiceName, other.WebServiceName) && EqualityComparer<SchemaDefinition?>.Default.Equals(SchemaDefinition, other.SchemaDefinition) && EqualityComparer<IEdmModel?>.Default.Equals(EdmModel, other.EdmModel) && EqualityComparer<ODataUri?>.Default.Equals(ODataUri, other.ODataUri);
        }
    }
}
