/*
 * Builds the exceptions and error items that the controllers raise. Most methods only create and
 * return an exception with a fixed, invariant-culture message, and the caller throws it.
 * GetNotFoundItem instead returns an error item carrying the GetItem_NoItemsFound fault, and the
 * permission exception gets its message through the error lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.CMF.PublicAPI
{
  internal class ExceptionModule : IExceptionModule
  {
    private readonly IInnovatorContext _innovator;
    private readonly IErrorLookup _errorLookup;

    public ExceptionModule(IInnovatorContext innovator, IErrorLookup errorLookup)
    {
      _innovator = innovator;
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// The item is returned, not thrown, so callers send it back as the response. requestItem must
    /// not be null, because its node is written into the fault detail.
    /// </summary>
    public Item GetNotFoundItem(string itemTypeName, Item requestItem)
    {
      Item result = _innovator.newItem();
      SetNoItemsFoundFaultCode(result.dom, itemTypeName, requestItem.node);
      return result;
    }

    /// <summary>
    /// The fault text comes from the error lookup under GetItem_NoItemsFound with the type name.
    /// The detail embeds the request XML between CRLF breaks; for type Doc it reads: No items of
    /// type 'Doc' found using the criteria: CRLF &lt;Item .../&gt; CRLF.
    /// </summary>
    private void SetNoItemsFoundFaultCode(XmlDocument dom, string itemTypeName, XmlNode criteriaNode)
    {
      const string newLine = "\r\n";
      string faultText = _errorLookup.Lookup("GetItem_NoItemsFound", itemTypeName);
      string faultDetail = string.Format(
          CultureInfo.InvariantCulture,
          "No items of type '{0}' found using the criteria: {1}{2}{1}",
          itemTypeName, newLine, criteriaNode.OuterXml
      );
      Soap.SetErrorMessage(dom, FaultCodes.GetItem_NoItemsFound, faultText, faultDetail);
    }

    public ArgumentException GetMultiIdException()
    {
      return new ArgumentException("Only one criterion is possible \"id\" or \"idlist\", not both.");
    }

    public ArgumentException GetInvalidDocumentTypeException(string documentType)
    {
      return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", documentType));
    }

    /// <summary>
    /// The item argument only supplies the parameter name "item" through nameof; its value is not
    /// used.
    /// </summary>
    public ArgumentNullException GetSourceItemIsNullException(Item item)
    {
      return new ArgumentNullException(nameof(item), "item can't be null");
    }

    public ArgumentException GetItemPropertyIsRequired(string propertyName)
    {
      return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" property is required", propertyName));
    }

    public ArgumentException GetItemPropertyHasInvalidValue(string propertyName)
    {
      return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" property has invalid value", propertyName));
    }

    public FormatException GetInvalidStyleFormatException(string propertyName)
    {
      return new FormatException(string.Format(CultureInfo.InvariantCulture, "\"style\" attribute on property {0} has invalid format", propertyName));
    }

    public ArgumentException GetDocumentNotHaveElementException(string documentId, string elementType, string elementId)
    {
      return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Document '{0}' doesn't have element '{1}' with id '{2}'", documentId, elementType, elementId));
    }

    public ItemNotFoundException GetBoundItemNotFoundException(string boundItemId)
    {
      return new ItemNotFoundException(string.Format(CultureInfo.InvariantCulture, "\"bound item\" with id=\"{0}\" is not found", boundItemId));
    }

    public ArgumentException GetPropertyIsReadOnlyException(string propertyName, string elementType, string elementId)
    {
      return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property \"{0}\" in element \"{1}\" with id=\"{2}\" is \"read only\"", propertyName, elementType, elementId));
    }

    /// <summary>
    /// The suppression covers the word idlist in the message text.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "idlist")]
    public FormatException GetIdAttributeShouldBeSpecifiedException()
    {
      return new FormatException(string.Format(CultureInfo.InvariantCulture, "\"id\" or \"idlist\" attribute should be specified"));
    }

    /// <summary>
    /// Passes the permission type, property type and ids as failure details to
    /// InsufficientPermissionsException.Create, together with the error lookup.
    /// </summary>
    public InsufficientPermissionsException GetInsuficientPermissionException(
      PermissionType permissionType,
      string propertyType,
      IList<string> ids)
    {
      return InsufficientPermissionsException.Create(_errorLookup, new FailedPermissionDetails(permissionType, propertyType, ids));
    }
  }
}
