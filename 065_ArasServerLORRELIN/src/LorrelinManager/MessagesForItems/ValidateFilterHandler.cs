/*
 * Checks a caller-supplied message filter before use. The filter must request type SecureMessage
 * and action get, both compared case-insensitively, and must have no where attribute. Each failure
 * throws PropertyValueFormatException with a looked-up message. The rules are tested in that
 * order, so the first failing rule decides which error is reported.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;
using System;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class ValidateFilterHandler : IActionHandler<ValidateFilter>
    {
        private readonly IErrorLookup _errorLookup;

        public ValidateFilterHandler(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public void Invoke(ValidateFilter action)
        {
            XmlElement filter = action.FilterItem;
            string itemType = filter.GetAttribute("type");
            if (string.IsNullOrEmpty(itemType) || !string.Equals(itemType, "SecureMessage", StringComparison.OrdinalIgnoreCase))
            {
                throw new PropertyValueFormatException(_errorLookup.Lookup("LORRELIN_FilterInvalidFormatTypeNotSM"));
            }

            string actionFilter = filter.GetAttribute("action");
            if (string.IsNullOrEmpty(actionFilter) || !string.Equals(actionFilter, "get", StringComparison.OrdinalIgnoreCase))
            {
                throw new PropertyValueFormatException(_errorLookup.Lookup("LORRELIN_FilterInvalidFormatActionNotGet"));
            }

            // An empty where attribute passes, but any non-empty value is rejected.
            // GetMessagesForVersionHandler writes its own where attribute onto an imported filter.
            if (!string.IsNullOrEmpty(filter.GetAttribute("where")))
            {
                throw new PropertyValueFormatException(_errorLookup.Lookup("LORRELIN_FilterInvalidFormatFilterCannotHaveWhere"));
            }
        }
    }
}
