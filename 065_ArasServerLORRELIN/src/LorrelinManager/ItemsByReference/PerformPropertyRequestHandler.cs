/*
 * Builds a follow-up AML request for the items that one property points to. It loads ItemForReq
 * into the request and runs it through IGetItem into TempDom. If the result is faulted, it throws.
 * Otherwise it collects the ids found under the Prop child of each node matched by XPath. Those
 * ids, their item type and a select list are then filled into MainItemTemplate. The select list
 * holds sequence properties in feed mode, or file fields together with a file type fragment
 * otherwise.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference
{
  internal sealed class PerformPropertyRequestHandler : IActionHandler<PerformPropertyRequest, string>
  {
    private readonly IGetItem _getItem;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheProperties _cacheProperties;

    public PerformPropertyRequestHandler(
      IGetItem getItem,
      ICacheItemType cacheItemType,
      ICacheProperties cacheProperties)
    {
      _getItem = getItem;
      _cacheItemType = cacheItemType;
      _cacheProperties = cacheProperties;
    }

    public string Invoke(PerformPropertyRequest action)
    {
      var request = action.Request;
      var tempDom = action.TempDom;
      var XPath = action.XPath;
      var itemForReq = action.ItemForReq;
      var mainItemTemplate = action.MainItemTemplate;
      var prop = action.Prop;
      var forFeedOnly = action.ForFeedOnly;

      request.LoadXml(itemForReq);
      _getItem.GetItem(request, tempDom);

      string result = string.Empty;
      string fileTypeToRequestItems = string.Empty;
      string propItemType = string.Empty;
      List<string> ids = new List<string>();
      // When HasZeroFault is true, no ids are collected and propItemType stays empty, so the
      // method returns an empty string.
      if (!tempDom.HasZeroFault())
      {
        if (tempDom.HasAnyFault())
        {
          throw new Exception(tempDom.GetFaultString());
        }

        foreach (XmlElement prefDoc in tempDom.SelectNodes(XPath))
        {
          var propNode = (XmlElement)prefDoc.SelectSingleNode(prop);
          // A self-closing property element such as <prop/> counts as empty and adds no id.
          if (propNode != null && !propNode.IsEmpty)
          {
            // A plain value supplies the type from its attribute and the id from its text. A
            // nested Item overrides both with its own type and id attributes. Every matched node
            // adds an id, but propItemType keeps only the last node's type.
            propItemType = propNode.Attributes["type"].Value;
            string id = propNode.InnerText;
            XmlNode itemNode = propNode.SelectSingleNode("Item");
            if (itemNode != null)
            {
              propItemType = itemNode.Attributes["type"].Value;
              id = itemNode.Attributes["id"].Value;
            }
            ids.Add(id);
          }
        }
      }

      if (!string.IsNullOrEmpty(propItemType))
      {
        string selectProperties = string.Empty;
        // For example, if sequence properties a and b exist, this builds "select='a, b,
        // classification, generation, keyed_name, itemtype'". If there are no sequence properties,
        // the select list stays empty.
        if (forFeedOnly)
        {
          PropertiesList properties = _cacheItemType.GetItemType(CriteriaType.Name, propItemType).GetProperties(_cacheProperties);
          for (int i = 0; i < properties.Count; i++)
          {
            if (properties[i].DataType == InnovatorDataType.Sequence)
            {
              if (string.IsNullOrEmpty(selectProperties))
              {
                selectProperties = properties[i].Name;
              }
              else
              {
                selectProperties += ", " + properties[i].Name;
              }
            }
          }
          if (!string.IsNullOrEmpty(selectProperties))
          {
            selectProperties = $"select='{selectProperties}, classification, generation, keyed_name, itemtype'";
          }
        }
        else
        {
          selectProperties = $"select='id,filename,file_type,keyed_name'";
          // This fragment fills template slot {3} and fetches each file's type with its viewer URL
          // for the LORRELIN application; the viewers are read, no criterion of the files.
          fileTypeToRequestItems = "\t\t<file_type>" +
            "\t\t\t<Item type=\"FileType\" action=\"get\" select=\"id\">" +
            "\t\t\t\t<Relationships>" +
            "\t\t\t\t\t<Item type=\"View With\" action=\"get\" select=\"related_id(viewer_url)\" where=\"application='LORRELIN'\" isCriteria=\"0\" />" +
            "\t\t\t\t</Relationships>" +
            "\t\t\t</Item>" +
            "\t\t</file_type>";
        }
        // For example, ids A and B give "idlist='A,B'".
        string pureIdsReq = $"idlist='{string.Join(",", ids)}'";
        // The template slots are filled as {0} item type, {1} id list, {2} select list and {3}
        // file type fragment. Slot {3} is an empty string on the feed path.
        result += String.Format(CultureInfo.InvariantCulture, mainItemTemplate, propItemType, pureIdsReq, selectProperties, fileTypeToRequestItems);
      }
      return result;
    }
  }
}
