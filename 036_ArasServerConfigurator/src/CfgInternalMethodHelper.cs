/*
 * Shared guard and parsing helpers for the configurator methods: checks on the incoming request
 * item, parsing of an XML string into a node, and an Innovator item factory that drops the isNew
 * and isTemp attributes.
 */
using System;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.Configurator
{
  internal static class CfgInternalMethodHelper
  {
    internal static void VerifyItemIsMethodItemTypeAndThrowException(XmlElement itemXml)
    {
      if (itemXml == null)
      {
        throw new ArgumentNullException(nameof(itemXml));
      }
      // The check passes if either the type name or the fixed typeId matches, both compared
      // case-insensitively. It throws only when both differ.
      if (!"Method".Equals(itemXml.GetAttribute("type"), StringComparison.OrdinalIgnoreCase) && !"87879A09B8044DE380D59DF22DE1867F".Equals(itemXml.GetAttribute("typeId"), StringComparison.OrdinalIgnoreCase))
      {
        throw new ArgumentException("The requested method has to be called with the \"Method\" type or the corresponding typeId");
      }
    }

    internal static void CheckNotNullAndThrowException(object reference, string exceptionMessage)
    {
      if (reference == null)
      {
        throw new InnovatorServerException(exceptionMessage);
      }
    }

    internal static XmlNode GetXmlNodeFromString(string text)
    {
      // Empty or null text yields null rather than an exception.
      if (string.IsNullOrEmpty(text))
      {
        return null;
      }

      var xmlDoc = BaseXml.CreateNewXMLDocument();
      try
      {
        xmlDoc.PreserveWhitespace = false;
        xmlDoc.LoadXml(text);
      }
      catch (XmlException)
      {
        // A parse failure is rethrown as an InnovatorServerException, so callers see one error
        // type for malformed expressions.
        throw new InnovatorServerException("An incoming expression is not well formed. Please check format");
      }

      return xmlDoc.DocumentElement;
    }

    /// <summary>
    /// As an extension method this can be called on a null Innovator, and it returns null in that
    /// case. The new item loses its isNew and isTemp attributes.
    /// </summary>
    internal static Item newItemEx(this Innovator innovator, string itemTypeName)
    {
      if (innovator is null)
      {
        return null;
      }

      Item item = innovator.newItem(itemTypeName);
      item.removeAttribute("isNew");
      item.removeAttribute("isTemp");
      return item;
    }
  }
}
