/*
 * Holds the processing state of a web-service request as a record. It carries the base record's
 * service identity, schema, EDM model and parsed OData URI, plus OData metadata, rules, the root
 * type definition, the AML response document and a request executor. These five extra properties
 * are nullable and settable, so they stay null after the parameterless constructor until assigned.
 * Copying, printing, equality and hashing each handle the base record first, then these five in
 * declared order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aras.Server.OData;
using Microsoft.OData.Edm;
using Microsoft.Extensions.Logging;
using System.Linq;
using Microsoft.OData.UriParser;
using Aras.Server.Core;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsProcessingContext : CwsProcessingContextBase
    {
        public IODataMetadata? ODataMetadata
        {
            get;
            set;
        }

        public IODataRules? ODataRules
        {
            get;
            set;
        }

        public TypeDefinition? RootType
        {
            get;
            set;
        }

        public XmlDocument? AmlResponse
        {
            get;
            set;
        }

        public IInnovatorRequestsExecutor? RequestExecutor
        {
            get;
            set;
        }

        public CwsProcessingContext() : base()
        {
        }

        /// <summary>
        /// Serves `with` expressions by assigning every property from the original, so
        /// reference-typed values such as the XmlDocument and executor are shared by both records,
        /// not cloned.
        /// </summary>
        protected CwsProcessingContext(CwsProcessingContext original) : base(original)
        {
            ODataMetadata = original.ODataMetadata;
            ODataRules = original.ODataRules;
            RootType = original.RootType;
            AmlResponse = original.AmlResponse;
            RequestExecutor = original.RequestExecutor;
        }

        /// <summary>
        /// Yields text like "CwsProcessingContext { &lt;base members&gt;, ODataMetadata = ...,
        /// RequestExecutor = ... }"; PrintMembers below returns true, so a space is written before
        /// the closing brace.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CwsProcessingContext");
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
            // The base call is CwsProcessingContextBase.PrintMembers, which returns true, so the
            // ", " separator is always written between the base members and these.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("ODataMetadata = ");
            // Appending a null object adds no text, so an unset property prints as "ODataMetadata
            // = " followed directly by the next separator.
            builder.Append((object?)ODataMetadata);
            builder.Append(", ODataRules = ");
            builder.Append((object?)ODataRules);
            builder.Append(", RootType = ");
            builder.Append((object?)RootType);
            builder.Append(", AmlResponse = ");
            builder.Append((object?)AmlResponse);
            builder.Append(", RequestExecutor = ");
            builder.Append((object?)RequestExecutor);
            return true;
        }

        public override int GetHashCode()
        {
            // Folds the base hash and each property hash in declared order as h = h * -1521134295
            // + hash(property); a null property contributes 0.
            return (((((((((base.GetHashCode() * -1521134295) + EqualityComparer<IODataMetadata?>.Default.GetHashCode(ODataMetadata)) * -1521134295) + EqualityComparer<IODataRules?>.Default.GetHashCode(ODataRules)) * -1521134295) + EqualityComparer<TypeDefinition?>.Default.GetHashCode(RootType)) * -1521134295) + EqualityComparer<XmlDocument?>.Default.GetHashCode(AmlResponse)) * -1521134295) + EqualityComparer<IInnovatorRequestsExecutor?>.Default.GetHashCode(RequestExecutor);
        }

        public virtual bool Equals(CwsProcessingContext? other)
        {
            // Returns true at once for the same instance; otherwise it requires equal base members
            // and then compares each property with its default comparer, stopping at the first
            // mismatch. Types that don't override Equals are compared by reference.
            return (object)this == other || base.Equals((CwsProcessingContextBase?)other) && EqualityComparer<IODataMetadata?>.Default.Equals(ODataMetadata, other.ODataMetadata) && EqualityComparer<IODataRules?>.Default.Equals(ODataRules, other.ODataRules) && EqualityComparer<TypeDefinition?>.Default.Equals(RootType, other.RootType) && EqualityComparer<XmlDocument?>.Default.Equals(AmlResponse, other.AmlResponse) && EqualityComparer<IInnovatorRequestsExecutor?>.Default.Equals(RequestExecutor, other.RequestExecutor);
        }
    }
}
