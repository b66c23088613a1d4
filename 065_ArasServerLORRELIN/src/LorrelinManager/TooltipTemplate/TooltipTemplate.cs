/*
 * Expands placeholders in a tooltip template into property values of related items. Each token has
 * the form ${Subject:property} or ${Subject:@attribute}, with an optional (xpath) suffix. The
 * first pass parses each token into a Criteria, matches it to a required item by name, and fetches
 * that item once through a GetItem action. The second pass swaps each token for the item's value,
 * or for a localized unavailable text when no item or id exists. All of this runs while the Super
 * User identity is granted.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.TooltipTemplate
{
    internal sealed class GetTooltipTemplateHandler : IActionHandler<GetTooltipTemplate, string>
    {
        private readonly ISecurityPermissions _secPermissions;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public GetTooltipTemplateHandler(ISecurityPermissions secPermissions, IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _secPermissions = secPermissions;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public string Invoke(GetTooltipTemplate action)
        {
            string tooltipTemplate = action.TooltipTemplate;
            var requiredItemsIds = action.RequiredItemsIds;
            string itemTypeName = action.ItemTypeName;
            Identity admin = Identity.GetByName("Super User");
            // The grant lasts until the using block disposes it, so every GetItem call below runs
            // under it.
            using (_secPermissions.GrantIdentity(admin))
            {
                Regex rgxTT = new Regex(@"\${[\w\s]+:@?[\w_]+(\(.*?\))?}");
                // A template that contains no token is returned unchanged.
                if (rgxTT.IsMatch(tooltipTemplate))
                {
                    IList<Criteria> criteriaList = new List<Criteria>();
                    // An id given as the text "null", in any letter case, becomes a real null, so
                    // tokens for that item count as unavailable.
                    var requiredItems = requiredItemsIds.Select(item => new RequiredItem { Name = item.Key, Id = string.Compare(item.Value, "null", StringComparison.OrdinalIgnoreCase) == 0 ? null : item.Value }).ToList();

                    foreach (var criteria in rgxTT.Matches(tooltipTemplate))
                    {
                        Criteria criteriaListItem = new Criteria { OriginalCriteria = criteria.ToString() };
                        // Stripping the {, } and $ characters and then splitting on ':' turns
                        // ${Doc:description(//b)} into ["Doc", "description(//b)"].
                        var subjectPart = Regex.Replace(criteriaListItem.OriginalCriteria, @"[{}$]", string.Empty).Split(':');
                        criteriaListItem.Subject = subjectPart[0];
                        if (subjectPart[1].Contains("@"))
                        {
                            subjectPart[1] = subjectPart[1].Replace("@", string.Empty);
                            criteriaListItem.IsAttribute = true;
                        }
                        rgxTT = new Regex(@"\(.*\)");
                        string xpath = string.Empty;
                        string property = subjectPart[1];
                        // The greedy parenthesized part is cut off the property and unwrapped, so
                        // description(//b) yields the property description and the xpath //b.
                        if (rgxTT.IsMatch(subjectPart[1]))
                        {
                            xpath = rgxTT.Match(subjectPart[1]).Value;
                            property = property.Replace(xpath, string.Empty);
                            xpath = xpath.Substring(1, xpath.Length - 2);
                        }
                        criteriaListItem.XPath = xpath;
                        criteriaListItem.Property = property;

                        RequiredItem requiredItem = requiredItems.FirstOrDefault(item => string.Compare(item.Name, criteriaListItem.Subject, StringComparison.OrdinalIgnoreCase) == 0);

                        // A subject that names the item type itself falls back to the required
                        // entry called Item.
                        if (requiredItem == null && string.Compare(itemTypeName, criteriaListItem.Subject, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            requiredItem = requiredItems.FirstOrDefault(item => string.Compare(item.Name, "Item", StringComparison.OrdinalIgnoreCase) == 0);
                        }

                        // The fetched node is cached on the shared RequiredItem, so several tokens
                        // with the same subject cause only one GetItem call.
                        if (requiredItem != null && requiredItem.Item == null)
                        {
                            requiredItem.Item = _actionProcessor.Process(new GetItem(itemTypeName, requiredItem.Name, requiredItem.Id));
                        }
                        // A token is unavailable when no required item matched, the fetch returned
                        // null, or the id is null or empty. The null-conditional check runs first,
                        // so Id is read only on a non-null item.
                        criteriaListItem.IsUnavailable = (requiredItem?.Item == null) || string.IsNullOrEmpty(requiredItem.Id);
                        criteriaListItem.RequiredItem = requiredItem;
                        criteriaList.Add(criteriaListItem);
                    }

                    foreach (var item in criteriaList)
                    {
                        string replacement;
                        if (item.IsUnavailable)
                        {
                            replacement = _errorLookup.Lookup("LORRELIN_Unavailable");
                        }
                        else
                        {
                            replacement = item.IsAttribute ? ((XmlElement)item.RequiredItem.Item)
                                .GetAttribute(item.Property) : XmlItem.GetItemProperty(item.RequiredItem.Item, item.Property);

                            if (string.Compare(item.Property, "filename", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // For the filename property the extension is dropped, so spec.pdf
                                // is shown as spec.
                                replacement = Path.GetFileNameWithoutExtension(replacement);
                            }
                            if (!string.IsNullOrEmpty(item.XPath))
                            {
                                var parser = BaseXml.CreateNewXMLDocument();
                                // The value is wrapped in a root element and parsed as XML so the
                                // xpath runs against its markup. When the xpath finds no node, the
                                // token becomes an empty string.
                                parser.LoadXml(string.Format(CultureInfo.InvariantCulture, "<root>{0}</root>", replacement));
                                var x = parser.SelectSingleNode(item.XPath);
                                replacement = x != null ? x.InnerText : string.Empty;
                            }
                        }
                        // Replace swaps every occurrence of the token, so a repeated token is
                        // filled on its first pass and later entries for it find nothing to
                        // replace.
                        tooltipTemplate = tooltipTemplate.Replace(item.OriginalCriteria, replacement);
                    }
                }
                return tooltipTemplate;
            }
        }
    }

    /// <summary>
    /// Pairs a name and id from the request with the node fetched for them. Item stays null until
    /// the first token that needs it triggers the fetch.
    /// </summary>
    internal class RequiredItem
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public System.Xml.XmlNode Item;
    }
}
