/*
 * Processing context for a service-document request: the base record's fields plus one settable
 * ServiceDocument, which is null after the parameterless constructor until assigned. Printing,
 * hashing, equality and copying each extend the base versions with that single property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.OData;

namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsServiceDocumentProcessingContext : CwsProcessingContextBase
    {
        public ServiceDocument ServiceDocument { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CwsServiceDocumentProcessingContext");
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
            // CwsProcessingContextBase.PrintMembers returns true, so ", ServiceDocument = " always
            // follows the base members.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("ServiceDocument = ");
            builder.Append((object?)ServiceDocument);
            return true;
        }

        public override int GetHashCode()
        {
            // With base hash b the result is b * -1521134295 + hash(ServiceDocument), and a null
            // document adds 0.
            return base.GetHashCode() * -1521134295 + EqualityComparer<ServiceDocument?>.Default.GetHashCode(ServiceDocument);
        }

        public virtual bool Equals(CwsServiceDocumentProcessingContext? other)
        {
            // Equal only when the base members match and both ServiceDocument values are equal
            // under the default comparer.
            return (object)this == other || base.Equals((CwsProcessingContextBase?)other) && EqualityComparer<ServiceDocument?>.Default.Equals(ServiceDocument, other.ServiceDocument);
        }
        
        public CwsServiceDocumentProcessingContext() : base()
        {
        }

        /// <summary>
        /// The copy refers to the same ServiceDocument instance as the original.
        /// </summary>
        protected CwsServiceDocumentProcessingContext(CwsServiceDocumentProcessingContext original) : base(original)
        {
            ServiceDocument = original.ServiceDocument;
        }
    }
}
