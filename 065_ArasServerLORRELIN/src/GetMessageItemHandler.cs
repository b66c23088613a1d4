/*
 * Fetches the secure message item that a request names. It first checks that the request item's
 * type is a message type and that it carries an id. It then runs the whole request through the
 * item getter into a new document. It returns the item from that response, and any failure is
 * raised as an InnovatorServerException whose text is looked up by key.
 */
using System;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;
using System.Globalization;

namespace Aras.Server.LORRELIN
{
    sealed class GetMessageItemHandler :
        IActionHandler<GetMessageItem, XmlElement>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IGetItem _getItem;

        public GetMessageItemHandler(IErrorLookup errorLookup, IGetItem getItem)
        {
            _errorLookup = errorLookup;
            _getItem = getItem;
        }

        public XmlElement Invoke(GetMessageItem action)
        {
            var inDom = action.RequestDocument;
            var reqItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);

            // This document is filled only by the getter call below, and the returned element is
            // taken from it.
            var outDom = BaseXml.CreateNewXMLDocument();
            var itemType = reqItem.GetAttribute("type");
            // The type is compared without regard to case, so "securemessage" passes. Any other
            // type is rejected before a fetch is tried.
            if (!StringComparer.OrdinalIgnoreCase.Equals(itemType, "SecureMessage") &&
                !StringComparer.OrdinalIgnoreCase.Equals(itemType, "StoredSecureMessage"))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_InvalidTypeAttributeValue"));
            }

            // The id is read as an item property, not an attribute, and an empty value is
            // rejected.
            if (string.IsNullOrEmpty(XmlItem.GetItemProperty(reqItem, "id")))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_ItemShouldHaveId"));
            }

            // The original request document is passed through unchanged, so the getter sees
            // exactly what the caller sent.
            _getItem.GetItem(inDom, outDom);
            if (Soap.HasAnyFault(outDom))
            {
                // The fault text from the response is the single format argument of the looked-up
                // message.
                throw new InnovatorServerException(
                    String.Format(
                        CultureInfo.InvariantCulture,
                        _errorLookup.Lookup("LORRELIN_FailedToGetMessage"),
                        Soap.GetFaultString(outDom)
                    )
                );
            }

            return Soap.GetNotNullRequestItem(outDom, _errorLookup);
        }
    }
}
