/*
 * Reads the "flag" attribute of the request item and turns it into a bool. "1" and "+1" give true,
 * "-1" gives false, and any other value raises an error.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    sealed class GetFlagHandler :
        IActionHandler<GetFlag, bool>
    {
        private readonly IErrorLookup _errorLookup;

        public GetFlagHandler(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public bool Invoke(GetFlag action)
        {
            var item = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);
            var flagAttrValue = item.GetAttribute("flag");

            // The comparison is ordinal and exact, so values such as "0", "true" or " 1" fall
            // through to the throw below.
            if (StringComparer.Ordinal.Equals(flagAttrValue, "1") || StringComparer.Ordinal.Equals(flagAttrValue, "+1"))
            {
                return true;
            }
            if (StringComparer.Ordinal.Equals(flagAttrValue, "-1"))
            {
                return false;
            }

            // The looked-up message is used as is, with no format arguments.
            throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_InvalidFlagValue"));
        }
    }
}
