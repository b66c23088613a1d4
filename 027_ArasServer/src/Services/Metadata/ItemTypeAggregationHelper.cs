/*
 * Supplies factory methods that return delegates for item-type metadata requests. One delegate
 * wraps a SOAP response's result node into an Item element; the other writes a one-item AML
 * request for a Method action from query parameters. The fixed part, either the item type or the
 * action, is bound when the factory is called. The per-request parts are supplied each time the
 * delegate runs.
 */
using Aras.Server.Core;
using Aras.Server.Models;
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal class ItemTypeAggregationHelper
    {
        public static Func<XmlDocument, XmlDocument, string, XmlElement> BuildWrapResponseByItemTypeFunction(string itemType)
        {
            return (XmlDocument responseDocument, XmlDocument result, string itemTypeId) =>
            {
                var resultNode = Soap.GetResultNodeFromResponse(result);

                var item = responseDocument.CreateElement("Item");
                item.SetAttribute("item_type_id", itemTypeId);
                item.SetAttribute("type", itemType);
                // ImportNode deep-copies the result node into responseDocument. The returned Item
                // is created there but not attached, so the caller must append it.
                item.AppendChild(responseDocument.ImportNode(resultNode, true));

                return item;
            };
        }

        public static Func<MetadataRequestQueryParams, string, string> BuildOneItemActionRequestDomFunction(string action)
        {
            return (MetadataRequestQueryParams requestQueryParams, string itemTypeId) =>
            {
                if (requestQueryParams == null)
                {
                    throw new ArgumentException("No item query params found");
                }

                StringBuilder aml = new StringBuilder(FormattableString.Invariant($@"<AML><Item type='Method' action='{action}'>"));

                // Each condition becomes a child element of the Method item only when its value is
                // not blank.
                AddCondition(aml, requestQueryParams.ItemId, "item_id");
                // A non-null itemTypeId argument overrides the query's ItemTypeId; when it is
                // null, the query value is used.
                AddCondition(aml, requestQueryParams.ItemTypeId, "item_type_id", itemTypeId);
                AddCondition(aml, requestQueryParams.LocationName, "location_name");
                AddCondition(aml, requestQueryParams.ItemClassification, "item_classification");

                aml.Append(@"</Item></AML>");
                aml.AppendWindowsLine();

                return aml.ToString();
            };
        }

        private static void AddCondition(StringBuilder aml, string value, string name, string parameterValue = null)
        {
            // parameterValue wins whenever it is non-null, even when it is blank. In that case the
            // condition is skipped rather than falling back to value.
            value = parameterValue ?? value;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (name.Equals("item_classification", StringComparison.Ordinal))
                {
                    // Classification values are escaped twice for apostrophes: ' becomes &apos;
                    // and then &amp;apos;. Other characters are escaped once.
                    value = SecurityElement
                        .Escape(value)
                        .Replace("&apos;", SecurityElement.Escape("&apos;"), StringComparison.InvariantCulture);
                }
                else
                {
                    value = SecurityElement.Escape(value);
                }

                aml.AppendFormat(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>", name, value);
            }
        }
    }
}
