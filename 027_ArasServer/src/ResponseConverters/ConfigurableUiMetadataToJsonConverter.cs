/*
 * Renders Configurable UI metadata responses as JSON. WriteJson turns a SOAP fault into an error
 * object, a zero fault into an empty array, an aggregated response into an object keyed by item
 * type id, and a single result into a tree. Items are first converted to flat JObjects, with
 * attributes as @name keys, property elements as values, and a few properties parsed as JSON.
 * TransformCuiTree then nests them by their parent_menu or parent_control links, and control items
 * also get their grouped sub-items and alternative controls converted.
 */
namespace Aras.Server.ResponseConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using Aras.Server.Core;
    using Aras.Server.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class ConfigurableUiMetadataToJsonConverter : JsonConverter<ConfigurableUiMetadataResponse>
    {
        /// <summary>
        /// Child groups of a control whose Item elements become arrays on the converted control;
        /// CommandBarItems is also nested as a menu tree.
        /// </summary>
        private static List<string> sectionItemsGroupNodeNames = new List<string>{
            "CommandBarItems",
            "CuiFormFields",
            "EventHandlers",
            "CuiRules",
        };

        /// <summary>
        /// Properties whose text holds JSON. Each maps to its parser and to the value used when the
        /// text is empty or fails to parse; additional_data falls back to an empty object, the
        /// others to null.
        /// </summary>
        private static Dictionary<string, ValueTuple<Func<string, JToken>, JToken>> JSONValueParseInfoDictionary = new Dictionary<string, ValueTuple<Func<string, JToken>, JToken>>
        {
            { "additional_data", new ValueTuple<Func<string, JToken>, JToken>(JObject.Parse, JObject.Parse("{}")) },
            { "behavior_text", new ValueTuple<Func<string, JToken>, JToken>(JObject.Parse, null) },
            { "condition_text", new ValueTuple<Func<string, JToken>, JToken>(JArray.Parse, null) },
        };

        public override void WriteJson(JsonWriter writer, ConfigurableUiMetadataResponse value, JsonSerializer serializer)
        {
            JToken json;
            // A non-zero fault is checked first, so a fault is never rendered as data; a zero
            // fault means no data and yields an empty array.
            if (Soap.HasNonZeroFault(value.Response))
            {
                json = ProcessResponseFault(value.Response);
            }
            else if (Soap.HasZeroFault(value.Response))
            {
                json = ProcessResponseZeroFault();
            }
            else if (value.AggregateResponse)
            {
                json = ConfigurableUiAggregationToJson(value.Response);
            }
            else
            {
                json = ConfigurableUiToJson(Soap.GetResultNodeFromResponse(value.Response));
            }

            // The token is serialized to a string and written raw, bypassing the serializer's own
            // handling of the value.
            writer.WriteRaw(JsonConvert.SerializeObject(json));
        }

        private static JToken ProcessResponseFault(XmlDocument doc)
        {
            var humanReadableFaultMessage = Soap.GetHumanReadableFaultMessage(doc);
            // Looks up faultcode under Envelope, Body and Fault, accepting each either in the SOAP
            // envelope namespace or in no namespace. A missing or blank code becomes
            // InternalError.
            var faultCodeNode = doc.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/faultcode");
            var faultCode = string.IsNullOrWhiteSpace(faultCodeNode?.InnerText) ? "InternalError" : faultCodeNode.InnerText;

            return new JObject
            {
                {
                    "error",
                    new JObject
                    {
                        { "code", faultCode },
                        { "message", humanReadableFaultMessage },
                    }
                },
            };
        }

        private static JToken ProcessResponseZeroFault()
        {
            return new JArray();
        }

        private static JToken ConfigurableUiAggregationToJson(XmlDocument doc)
        {
            var json = new JObject();
            // Only result items that carry a nested Result are taken. Each is converted on its own
            // and stored under its item_type_id attribute, so a repeated id keeps the last one.
            var itemTypesNodes = doc.SelectNodes("//Result/Item[Result]");
            foreach (XmlElement itemTypeNode in itemTypesNodes)
            {
                var itemTypeId = itemTypeNode.GetAttribute("item_type_id");
                json[itemTypeId] = ConfigurableUiToJson(itemTypeNode.SelectSingleNode("./Result") as XmlElement);
            }

            return json;
        }

        private static JToken ConfigurableUiToJson(XmlElement resultNode)
        {
            // Determine the Xml document is the UI configuration of parent Menu or parent Control
            // * If the document is the UI configuration of parent Menu,
            //     use node @id and property parent_menu to calculate the tree
            // * Otherwise, for control configuration,
            //     use node @id and property parent_control to calculate the tree
            var processingCuiControl = resultNode?.SelectSingleNode("./Item/@type")?.InnerText == "cui_Control";
            // Collects one flat JObject per Item. With a null result node it stays empty, and
            // TransformCuiTree then returns an empty tree.
            var groupIdentifier = new JArray();
            var parentProperty = "parent_menu";

            if (resultNode != null)
            {
                var itemNodes = resultNode.SelectNodes("Item");

                if (processingCuiControl)
                {
                    parentProperty = "parent_control";
                }

                // and the calculate the CUI tree
                foreach (XmlElement itemNode in itemNodes)
                {
                    groupIdentifier.Add(
                        ProcessCUIItem(itemNode));
                }
            }

            if (processingCuiControl)
            {
                foreach (JObject currentControl in groupIdentifier)
                {
                    // The id property element, not the @id attribute, is used to find this
                    // control's XML again for its alternative controls and groups.
                    var currentControlId = currentControl.Value<string>("id");
                    var alternativeControlsNodes = resultNode.SelectNodes($"./Item[@id=\"{currentControlId}\"]/AlternativeControls/Item");
                    var alternativeControlsCount = alternativeControlsNodes.Count;
                    if (alternativeControlsCount > 0)
                    {
                        // The initializer adds each converted alternative control as its own array
                        // element.
                        var alternativeControls = new JArray()
                        {
                            (from XmlElement x in alternativeControlsNodes select ProcessCUIItem(x)),
                        };

                        foreach (JObject alternativeControl in alternativeControls.Cast<JObject>())
                        {
                            var alternativeControlId = alternativeControl.Value<string>("id");
                            // Each alternative control reads its groups from under its own parent
                            // control's node, located by the alternative control's id property.
                            ConvertCuiControlGroupProperties(
                                resultNode,
                                alternativeControl,
                                $"./Item[@id=\"{currentControlId}\"]/AlternativeControls/Item[@id=\"{alternativeControlId}\"]");
                        }

                        currentControl["AlternativeControls"] = alternativeControls;
                    }

                    ConvertCuiControlGroupProperties(
                        resultNode,
                        currentControl,
                        $"./Item[@id=\"{currentControlId}\"]");
                }
            }

            // Controls are nested by parent_control and menus by parent_menu.
            return TransformCuiTree(groupIdentifier, parentProperty);
        }

        // #region Process the CUI JSON.
        private static JObject ProcessCUIItem(XmlElement itemElement)
        {
            var resultItem = new JObject();
            ProcessElementAttributes(resultItem, itemElement);

            // Handle item properties
            foreach (XmlNode child in itemElement)
            {
                var elementChild = child as XmlElement;
                if (elementChild != null)
                {
                    var elementChildName = elementChild.Name;

                    // Properties listed in JSONValueParseInfoDictionary become parsed JSON tokens;
                    // all others become strings or null.
                    if (JSONValueParseInfoDictionary.ContainsKey(elementChildName))
                    {
                        var childJSONValue = GetJSONPropertyValue(elementChildName, elementChild.InnerText);
                        resultItem.Add(elementChildName, childJSONValue);
                    }
                    else
                    {
                        ProcessPropertyElementValue(resultItem, elementChild);
                    }
                }
            }

            return resultItem;
        }

        private static void ProcessPropertyElementValue(JObject resultObject, XmlElement element)
        {
            // Attributes of an id element are skipped. Any other property element adds prefixed
            // keys, e.g. <name keyed_name=N> adds name@keyed_name.
            if (!element.Name.Equals("id", StringComparison.Ordinal))
            {
                ProcessElementAttributes(resultObject, element);
            }

            // is_null="1" maps to a JSON null; otherwise the inner text is kept, so an empty
            // element gives an empty string. A repeated element name overwrites the earlier value.
            var propertyValue = element.GetAttribute("is_null") == "1"
                ? null
                : element.InnerText;

            resultObject[element.Name] = propertyValue;
        }

        private static JToken GetJSONPropertyValue(string propertyName, string json)
        {
            // Empty text and text that throws JsonReaderException both return the dictionary's
            // fallback, e.g. an empty additional_data becomes {} and a broken condition_text
            // becomes null.
            if (string.IsNullOrEmpty(json))
            {
                return JSONValueParseInfoDictionary[propertyName].Item2;
            }

            try
            {
                return JSONValueParseInfoDictionary[propertyName].Item1(json);
            }
            catch (JsonReaderException)
            {
                return JSONValueParseInfoDictionary[propertyName].Item2;
            }
        }

        private static void ProcessElementAttributes(JObject resultObject, XmlElement element)
        {
            foreach (XmlAttribute attr in element.Attributes)
            {
                if (AttributeIsNotNull(attr) && AttributeIsNotXmlLang(attr))
                {
                    // Item attributes use @name, so type becomes @type. Attributes of other
                    // elements are prefixed by the element name, e.g. keyed_name on source_id
                    // becomes source_id@keyed_name.
                    var key = ElementIsItem(element)
                                        ? string.Format(CultureInfo.InvariantCulture, "@{0}", attr.Name)
                                        : string.Format(CultureInfo.InvariantCulture, "{0}@{1}", element.Name, attr.Name);

                    // The first value for a key wins; later attributes that map to the same key
                    // are ignored.
                    if (!resultObject.ContainsKey(key))
                    {
                        var property = new JProperty(key, attr.Value);
                        resultObject.Add(property);
                    }
                }
            }
        }

        private static bool ElementIsItem(XmlElement element)
        {
            return element.Name.Equals("Item", StringComparison.Ordinal);
        }

        private static bool AttributeIsNotXmlLang(XmlAttribute attr)
        {
            return !attr.Name.Equals("xml:lang", StringComparison.Ordinal);
        }

        private static bool AttributeIsNotNull(XmlAttribute attr)
        {
            return !attr.Name.Equals("is_null", StringComparison.Ordinal);
        }

        private static void ConvertCuiControlGroupProperties(XmlElement controlNode, JObject convertedControlItem, string pathToGroupProperty)
        {
            foreach (var groupPropertyName in sectionItemsGroupNodeNames)
            {
                // Each group is read from under the given path; an absent or empty group adds no
                // property to the control.
                var cuiControlItems = controlNode.SelectNodes($"{pathToGroupProperty}/{groupPropertyName}/Item");
                var isArrayOfGroupProperties = cuiControlItems.Count > 0;
                if (isArrayOfGroupProperties)
                {
                    var groupPropertyValue = new JArray()
                    {
                        (from XmlElement x in cuiControlItems select ProcessCUIItem(x)),
                    };
                    if (string.Equals(groupPropertyName, "CommandBarItems", StringComparison.OrdinalIgnoreCase))
                    {
                        // Command bar items are nested by parent_menu, the same way a menu is.
                        groupPropertyValue = TransformCuiTree(groupPropertyValue, "parent_menu");
                    }

                    convertedControlItem[groupPropertyName] = groupPropertyValue;
                }
            }
        }

        /// <summary>
        /// Transform CUI configuration that have only ids represent parent-child tree association.
        /// </summary>
        public static JArray TransformCuiTree(JArray menuJArray, string parentProperty)
        {
            // Works on a deep clone, so the caller's array is not changed. The result keeps only
            // items without a parent, each with a data array holding all its descendants in one
            // flat level. Example: with A having an empty parent, B with parent A and C with
            // parent B, B is listed in A's children by name and C in B's children; the tree is
            // [A], and A.data holds B and C.
            var menu = new JArray(menuJArray.DeepClone() as JArray);
            foreach (var currentObject in menu)
            {
                // Items whose parent value is empty are roots and are skipped here; a parent id
                // that matches no @id throws ArgumentException.
                var currentObjectPatentId = currentObject.Value<string>(parentProperty);
                if (!string.IsNullOrEmpty(currentObjectPatentId))
                {
                    var parentObject =
                        menu.FirstOrDefault(x => string.Equals(x.Value<string>("@id"), currentObjectPatentId, StringComparison.Ordinal)) as JObject;
                    if (parentObject == null)
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Parent container with id '{0}' is not found", currentObjectPatentId));
                    }

                    // True whenever the parent has the parent property at all, even with an empty
                    // value. Only a parent lacking the property gets the name in roots instead of
                    // children.
                    var isParentContainer = parentObject[parentProperty] != null;
                    if (isParentContainer)
                    {
                        if (!(parentObject["children"] is JArray))
                        {
                            parentObject["children"] = new JArray();
                        }

                        var parentObjectChildren = parentObject["children"] as JArray;
                        parentObjectChildren.Add(currentObject.Value<string>("name"));
                    }
                    else
                    {
                        if (!(parentObject["roots"] is JArray))
                        {
                            parentObject["roots"] = new JArray();
                        }

                        (parentObject["roots"] as JArray).Add(currentObject.Value<string>("name"));
                    }
                }
            }

            // Roots are the items whose parent value is empty or absent.
            var tree = new JArray(menu.Where(x => string.IsNullOrEmpty(x.Value<string>(parentProperty))));
            foreach (JObject rootMenu in tree)
            {
                // Only roots that are the direct parent of some item get a data array, which the
                // loop below fills.
                var isParent = menu.Any(x => string.Equals(rootMenu.Value<string>("@id"), x.Value<string>(parentProperty), StringComparison.Ordinal));
                if (isParent)
                {
                    rootMenu["data"] = new JArray();
                }
            }

            var children = menu.Where(x => !string.IsNullOrEmpty(x.Value<string>(parentProperty)));
            foreach (JObject item in children)
            {
                // Descendants at any depth are added to their topmost ancestor's data; an item
                // whose chain loops gets null and is left out.
                var mostTopParentMenu = GetMostTopParentMenu(menu, item, parentProperty);
                if (mostTopParentMenu != null)
                {
                    var currentObjectPatentId = mostTopParentMenu.Value<string>("@id");
                    (tree.First(x => string.Equals(x.Value<string>("@id"), currentObjectPatentId, StringComparison.Ordinal))["data"] as JArray).Add(item);
                }
            }

            return tree;
        }

        private static JObject GetMostTopParentMenu(JArray allObjects, JObject currentObject, string parentProperty)
        {
            var currentObjectPatentId = currentObject.Value<string>(parentProperty);
            // Holds every parent id seen while walking up; meeting one again means the chain is a
            // cycle.
            var currentObjectIdToRappellingCheck = new HashSet<string>() { currentObjectPatentId };
            var currentObjectParent = allObjects.FirstOrDefault(x => string.Equals(x.Value<string>("@id"), currentObject.Value<string>(parentProperty), StringComparison.Ordinal)) as JObject;
            // try to go up and find the most top parent
            while (!string.IsNullOrEmpty(currentObjectParent.Value<string>(parentProperty)))
            {
                currentObjectPatentId = currentObjectParent.Value<string>(parentProperty);

                // Check the rappelling
                if (currentObjectIdToRappellingCheck.Contains(currentObjectPatentId))
                {
                    return null;
                }

                currentObjectIdToRappellingCheck.Add(currentObjectPatentId);
                currentObjectParent = allObjects.FirstOrDefault(x => string.Equals(x.Value<string>("@id"), currentObjectPatentId, StringComparison.Ordinal)) as JObject;
            }

            // The first ancestor whose parent value is empty, that is, a root.
            return currentObjectParent;
        }

        // #endregion Process the CUI JSON.

        public override ConfigurableUiMetadataResponse ReadJson(JsonReader reader, Type objectType, ConfigurableUiMetadataResponse existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reading is not supported; this converter only writes.
            throw new NotSupportedException();
        }
    }
}
