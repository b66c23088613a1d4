/*
 * Builds the errors that CMF code reports. Each method returns an exception object, or for
 * GetNotFoundItem an Item built from the request, which the caller throws or sends back. The
 * members cover bad input (a required or invalid property, a missing id attribute, a bad style
 * format, several ids), a document missing an element, a bound item that is not found, a property
 * that is read-only, and insufficient permissions over a list of ids.
 */
using System;
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal interface IExceptionModule
    {
        Item GetNotFoundItem(string itemTypeName, Item requestItem);

        ArgumentException GetMultiIdException();

        ArgumentException GetInvalidDocumentTypeException(string documentType);

        ArgumentNullException GetSourceItemIsNullException(Item item);

        ArgumentException GetItemPropertyIsRequired(string propertyName);

        ArgumentException GetItemPropertyHasInvalidValue(string propertyName);

        FormatException GetInvalidStyleFormatException(string propertyName);

        ArgumentException GetDocumentNotHaveElementException(string documentId, string elementType, string elementId);

        ItemNotFoundException GetBoundItemNotFoundException(string boundItemId);

        ArgumentException GetPropertyIsReadOnlyException(string propertyName, string elementType, string elementId);

        FormatException GetIdAttributeShouldBeSpecifiedException();

        InsufficientPermissionsException GetInsuficientPermissionException(PermissionType permissionType, string propertyType, IList<string> ids);
    }
}
