/*
 * Processing context for vault requests, adding one settable OData response to the base record's
 * fields; the response is null after the parameterless constructor until assigned. Printing,
 * hashing, equality and copying add that property after the base versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aras.Server.OData;

namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsVaultProcessingContext : CwsProcessingContextBase
    {
        public IODataResponse Response { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CwsVaultProcessingContext");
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
            // The base PrintMembers returns true, so the comma is always written before "Response
            // = ".
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Response = ");
            builder.Append((object?)Response);
            return true;
        }

        public override int GetHashCode()
        {
            // With base hash b the result is b * -1521134295 + hash(Response); an unset response
            // adds 0.
            return base.GetHashCode() * -1521134295 + EqualityComparer<IODataResponse?>.Default.GetHashCode(Response);
        }

        public virtual bool Equals(CwsVaultProcessingContext? other)
        {
            return (object)this == other || base.Equals((CwsProcessingContextBase?)other) && EqualityComparer<IODataResponse?>.Default.Equals(Response, other.Response);
        }

        public CwsVaultProcessingContext() : base()
        {
        }

        protected CwsVaultProcessingContext(CwsVaultProcessingContext original) : base(original)
        {
            // The copy shares the original's response object instead of creating a new one.
            Response = original.Response;
        }
    }
}
