/*
 * Collects the files to show for a set of items through their file selectors, and picks one markup
 * holder item for each file. Each incoming item's aggregation data is deserialized and passed to
 * ProcessItemsWithFS once per selector type, which gathers selector ids and a map from selector id
 * to item nodes. One AML get then fetches all those selectors. For every selector and item pair,
 * the selector's reference is parsed and resolved to file nodes, which are filtered by file type
 * and recorded per file id. The winning files get holder attributes and are copied into a new SOAP
 * result document, which is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.FileSelectorParsing;
using Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;
using Aras.Server.Lorrelin.LorrelinManager.TooltipTemplate;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Lorrelin.LorrelinManager.FilesForViewing
{
  internal sealed class CollectFilesForViewingHandler : IActionHandler<CollectFilesForViewing, XmlDocument>
  {
    private readonly IApplyAml _applyAml;
    private readonly ICacheItemType _cacheItemType;
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;
    private readonly FileRepresentations.IFileRepresentation _fileRepresentation;

    public CollectFilesForViewingHandler(
      IApplyAml _applyAml,
      ICacheItemType _cacheItemType,
      IErrorLookup _errorLookup,
      IActionProcessor _actionProcessor,
      FileRepresentations.IFileRepresentation fileRepresentation)
    {
      this._applyAml = _applyAml;
      this._cacheItemType = _cacheItemType;
      this._errorLookup = _errorLookup;
      this._actionProcessor = _actionProcessor;
      _fileRepresentation = fileRepresentation;
    }

    public XmlDocument Invoke(CollectFilesForViewing action)
    {
      XmlNodeList items = action.Items;
      // xmlDocument1 receives the selector query response and xmlDocument2 is the returned result.
      // Both get SOAP envelope borders so the Envelope/Body/Result paths below resolve, while doc
      // stays bare for the request AML.
      XmlDocument xmlDocument1 = BaseXml.CreateNewXMLDocument();
      XmlDocument xmlDocument2 = BaseXml.CreateNewXMLDocument();
      XmlDocument doc = BaseXml.CreateNewXMLDocument();
      XmlDocument doc1 = xmlDocument1;
      Soap.MakeBordersImplementation(doc1);
      XmlDocument doc2 = xmlDocument2;
      Soap.MakeBordersImplementation(doc2);
      // stringList1 gathers FileSelector ids and stringList2 gathers FileSelectorTemplate ids, and
      // each feeds its own id-in condition below.
      List<string> stringList1 = new List<string>();
      List<string> stringList2 = new List<string>();
      // Keyed by file id, so each file is output once with a single markup holder.
      Dictionary<string, LORRELIN.MarkupHolder> dictionary = new Dictionary<string, LORRELIN.MarkupHolder>();
      // Filled by ProcessItemsWithFS and read back using the id of each returned selector item.
      // Its entries are null-checked in the loop below.
      Dictionary<string, List<XmlNode>> fsDictionary = new Dictionary<string, List<XmlNode>>();
      string requestedAml = string.Empty;
      foreach (XmlNode xmlNode in (XmlNodeList)items)
      {
        // Every item must carry aggregation_data, because the attribute is read without a null
        // check.
        string innerText = xmlNode.Attributes["aggregation_data"].Value;
        LORRELIN.AggregationData obj = (LORRELIN.AggregationData)this._actionProcessor.Process<object>((IAction<object>)new DeserializeDataStringToObject(innerText, typeof (LORRELIN.AggregationData)));
        obj.ItemNode = xmlNode;
        // Both calls write into the same fsDictionary, but their ids go to separate lists, one per
        // selector type.
        this._actionProcessor.Process((IAction)new ProcessItemsWithFS(obj, "FileSelector", fsDictionary, stringList1));
        this._actionProcessor.Process((IAction)new ProcessItemsWithFS(obj, "FileSelectorTemplate", fsDictionary, stringList2));
      }
      // With ids a and b this appends <Item type='FileSelector' action='get'><id
      // condition='in'>a,b</id></Item>. The ids are joined with commas and are not quoted.
      if (stringList1.Any<string>())
        requestedAml += string.Format(CultureInfo.InvariantCulture, "<Item type='{0}' action='get'><id condition='in'>{1}</id></Item>", (object) "FileSelector", (object) string.Join(",", (IEnumerable<string>) stringList1));
      if (stringList2.Any<string>())
        requestedAml += string.Format(CultureInfo.InvariantCulture, "<Item type='{0}' action='get'><id condition='in'>{1}</id></Item>", (object) "FileSelectorTemplate", (object) string.Join(",", (IEnumerable<string>) stringList2));
      // When no item yields a selector id, nothing is queried and the empty result envelope is
      // returned.
      if (!string.IsNullOrEmpty(requestedAml))
      {
        doc.LoadXml("<AML>" + requestedAml + "</AML>");
        // Both requested Item elements go into one AML call, and their results land in doc1's
        // envelope.
        this._applyAml.Apply(doc, doc1);
        foreach (XmlNode node in doc1.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item"))
        {
          string innerText1 = node.Attributes["typeId"].Value;
          // The selector id is the key into fsDictionary. The indexer throws KeyNotFoundException
          // if a returned id was never recorded there.
          string innerText2 = node.Attributes["id"].Value;
          foreach (XmlNode xmlNode in fsDictionary[innerText2])
          {
            if (xmlNode != null)
            {
              string itemProperty1 = XmlItem.GetItemProperty(xmlNode, "id");
              string itemProperty2 = XmlItem.GetItemProperty(xmlNode, "itemtype");
              // The item type name comes from the itemtype property resolved through the item type
              // cache when that property is set, and otherwise from the node's type attribute.
              string name = string.IsNullOrEmpty(itemProperty2) ? xmlNode.Attributes["type"].Value : this._cacheItemType.GetItemType(CriteriaType.Id, itemProperty2).Name;
              string itemProperty3 = XmlItem.GetItemProperty(node, "reference");
              string filter = XmlItem.GetItemProperty(node, "filter");
              // The function table is fetched again for every selector and item pair, then given
              // to the parser together with the selector's reference.
              Dictionary<string, FunctionHandler> processView = this._actionProcessor.Process<Dictionary<string, FunctionHandler>>((IAction<Dictionary<string, FunctionHandler>>)new GetFileSelectorFunction());
              Aras.Server.Lorrelin.FileSelectorParsing.FileSelector fileSelector = this._actionProcessor.Process<Aras.Server.Lorrelin.FileSelectorParsing.FileSelector>((IAction<Aras.Server.Lorrelin.FileSelectorParsing.FileSelector>)new Aras.Server.Lorrelin.FileSelectorParsing.Parse(itemProperty3, processView));
              // Files are looked up for this single item id, using the legacy syntax and function
              // result from the parsed reference.
              XmlNodeList fileNodes = this._actionProcessor.Process<XmlNodeList>(( IAction<XmlNodeList>)new GetItemsByReference(fileSelector.LegacySyntax, fileSelector.FunctionResult, name, new List<string>()
              {
                itemProperty1
              }, false));
              // A filter of "pdf||dwg" gives ["pdf","dwg"], because empty parts are dropped. An
              // empty filter gives no entries, which means no filtering.
              string[] strArray1 = string.IsNullOrEmpty(filter) ? Array.Empty<string>() : filter.Split('|', StringSplitOptions.RemoveEmptyEntries);
              if (fileNodes != null)
              {
                foreach (XmlElement element in fileNodes)
                {
                  string itemProperty4 = XmlItem.GetItemProperty((XmlNode) element, "file_type");
                  // A file is kept when it has no file_type, when there is no filter, or when its
                  // type is listed. With ["pdf","dwg"], png is dropped, while pdf and files
                  // without a type stay.
                  if (string.IsNullOrEmpty(itemProperty4) || strArray1.Length == 0 || ((IEnumerable<string>) strArray1).Contains<string>(itemProperty4))
                  {
                    LORRELIN.MarkupHolder markupHolder1 = new LORRELIN.MarkupHolder();
                    string attribute = element.GetAttribute("id");
                    // A tooltip is set only when the selector has a tooltip_template.
                    string itemProperty5 = XmlItem.GetItemProperty(node, "tooltip_template");
                    if (!string.IsNullOrEmpty(itemProperty5))
                    {
                      // The ItemType placeholder gets the item node's typeId attribute, and the
                      // resolved type name is passed as a separate argument.
                      string tooltip = this._actionProcessor.Process<string>((IAction<string>)new GetTooltipTemplate(itemProperty5, new Dictionary<string, string>()
                      {
                        {
                          "File",
                          attribute
                        },
                        {
                          "Item",
                          itemProperty1
                        },
                        {
                          "ItemType",
                          xmlNode.Attributes["typeId"].Value
                        }
                      }, name));
                      XmlItem.SetItemProperty(element, "tooltip", tooltip);
                    }
                    // Every kept file records which selector found it, whether or not it later
                    // wins the markup holder choice.
                    element.SetAttribute("file_selector_type_id", innerText1);
                    element.SetAttribute("file_selector_id", innerText2);
                    // file_selector_has_frep is written only when the reference produced a
                    // function result. It is "1" when the file node has an fr_Representation
                    // relationship and "0" otherwise.
                    if (!string.IsNullOrEmpty(fileSelector.FunctionResult))
                    {
                      string str = element.SelectSingleNode("Relationships/Item[@type='fr_Representation']") != null ? "1" : "0";
                      element.SetAttribute("file_selector_has_frep", str);
                    }
                    markupHolder1.MarkupHolderId = itemProperty1;
                    markupHolder1.Reference = itemProperty3;
                    markupHolder1.MarkupHolderKeyedName = XmlItem.GetItemProperty(xmlNode, "keyed_name");
                    markupHolder1.MarkupHolderConfigId = XmlItem.GetItemProperty(xmlNode, "config_id");
                    markupHolder1.MarkupHolderVersion = XmlItem.GetItemProperty(xmlNode, "generation");
                    markupHolder1.FileNode = element;
                    markupHolder1.MarkupHolderItemTypeName = name;
                    // A file reached a second time, from another item or selector, competes with
                    // the holder already stored.
                    if (dictionary.ContainsKey(attribute))
                    {
                      // Items with different config ids claiming the same file are rejected. The
                      // message names the file and both holders with their references.
                      if (!string.Equals(dictionary[attribute].MarkupHolderConfigId, markupHolder1.MarkupHolderConfigId, StringComparison.Ordinal))
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, this._errorLookup.Lookup("LORRELIN_FileSelectedMoreThanOnce"), (object) XmlItem.GetItemProperty((XmlNode) element, "keyed_name"), (object) dictionary[attribute].MarkupHolderKeyedName, (object) dictionary[attribute].Reference, (object) markupHolder1.MarkupHolderKeyedName, (object) markupHolder1.Reference));
                      LORRELIN.MarkupHolder markupHolder2 = dictionary[attribute];
                      string markupHolderVersion = markupHolder2.MarkupHolderVersion;
                      // With equal generations the stored holder stays, because the check is
                      // strictly less-than. For example, 9 against 10 parses both as numbers and
                      // 10 wins. 9a against 10 is a binary string comparison, and 9a wins because
                      // '9' sorts after '1'.
                      string markupHolder1Version = markupHolder1.MarkupHolderVersion;
                      // For the same config, the holder with the greater generation wins. Numeric
                      // generations are compared as numbers, others as strings.
                      if (int.TryParse(markupHolderVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out int holderGeneration) && int.TryParse(markupHolder1Version, NumberStyles.Integer, CultureInfo.InvariantCulture, out int holder1Generation) ? holderGeneration < holder1Generation : Operators.CompareString(markupHolderVersion, markupHolder1Version, false) < 0)
                        dictionary[attribute] = markupHolder1;
                    }
                    else
                      dictionary.Add(attribute, markupHolder1);
                  }
                }
              }
            }
          }
        }
        // Holder attributes are set on the original file node before import, so the copied node
        // carries them.
        foreach (KeyValuePair<string, LORRELIN.MarkupHolder> keyValuePair in dictionary)
        {
          XmlElement fileNode = (XmlElement) keyValuePair.Value.FileNode;
          fileNode.SetAttribute("markup_holder_id", keyValuePair.Value.MarkupHolderId);
          fileNode.SetAttribute("markup_holder_config_id", keyValuePair.Value.MarkupHolderConfigId);
          fileNode.SetAttribute("markup_holder_keyed_name", keyValuePair.Value.MarkupHolderKeyedName);
          fileNode.SetAttribute("markup_holder_itemtype_name", keyValuePair.Value.MarkupHolderItemTypeName);
          // ImportNode with deep=true copies the file node and its children into xmlDocument2's
          // Result.
          xmlDocument2.DocumentElement.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result").AppendChild((XmlNode) xmlDocument2.ImportNode(keyValuePair.Value.FileNode, true));
        }
      }
      return xmlDocument2;
    }
  }
}
