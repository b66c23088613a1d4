/*
 * Produces the data for a relationships grid. It reads the source item id, its ItemType and the
 * RelationshipType from a table element, then queries all relationships of that type under the
 * source item, with paging, column selection and search criteria. If the RelationshipType has a
 * related ItemType, the related items are fetched in a second query and nested inside each
 * relationship's related_id. Errors from validation or from the first query are written into the
 * output document instead of being thrown.
 */
using System;
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class PopulateRelationshipsGridHandler : IActionHandler<PopulateRelationshipsGrid>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly Core.Abstractions.Internal.IGetItem _getItem;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheProperties _cacheProperties;
    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly IDatabase _database;

    public PopulateRelationshipsGridHandler(
      IErrorLookup errorLookup,
      Core.Abstractions.Internal.IGetItem getItem,
      ICacheItemType cacheItemType,
      ICacheProperties cacheProperties,
      ICacheRelationshipType cacheRelationshipType,
      IDatabase database)
    {
      _errorLookup = errorLookup;
      _getItem = getItem;
      _cacheItemType = cacheItemType;
      _cacheProperties = cacheProperties;
      _cacheRelationshipType = cacheRelationshipType;
      _database = database;
    }

    public void Invoke(PopulateRelationshipsGrid action)
    {
      XmlDocument outDom = action.OutDom;
      // Only the first table element anywhere in the request is read.
      XmlElement rgElem = (XmlElement)action.InDom.SelectSingleNode("//table");
      XmlElement tmpElement = (XmlElement)rgElem.SelectSingleNode("itemID");
      // Missing child elements become empty strings, which the validation below turns into a
      // fault.
      string sourceItemId = (tmpElement == null) ? string.Empty : tmpElement.InnerText;
      tmpElement = (XmlElement)rgElem.SelectSingleNode("type");
      string sourceItemTypeName = (tmpElement == null) ? string.Empty : tmpElement.InnerText;
      tmpElement = (XmlElement)rgElem.SelectSingleNode("relTypeID");
      string relTypeName = (tmpElement == null) ? string.Empty : tmpElement.InnerText;
      string[] selectOnlyThisRelatedProps = null;
      tmpElement = (XmlElement)rgElem.SelectSingleNode("selectOnlyThisRelatedProps");
      if (tmpElement != null)
      {
        // Property lists are semicolon separated. Empty text still yields one empty entry, so the
        // list counts as given.
        selectOnlyThisRelatedProps = tmpElement.InnerText.Split(';');
      }

      string[] selectOnlyThisRelshipProps = null;
      tmpElement = (XmlElement)rgElem.SelectSingleNode("selectOnlyThisRelshipProps");
      if (tmpElement != null)
      {
        selectOnlyThisRelshipProps = tmpElement.InnerText.Split(';');
      }

      // Starts with one empty entry so the IndexOf checks below work when no hidden list is sent.
      string[] hiddenRelatedProps = {string.Empty};
      tmpElement = (XmlElement)rgElem.SelectSingleNode("hiddenRelatedProps");
      if (tmpElement != null)
      {
        hiddenRelatedProps = tmpElement.InnerText.Split(';');
      }

      string[] hiddenRelshipProps = {string.Empty};
      tmpElement = (XmlElement)rgElem.SelectSingleNode("hiddenRelshipProps");
      if (tmpElement != null)
      {
        hiddenRelshipProps = tmpElement.InnerText.Split(';');
      }

      // The item id, the ItemType name and the RelationshipType are all required. If any is
      // missing, an Aras_GeneralServerFault is written to outDom and nothing is queried.
      if (string.IsNullOrEmpty(sourceItemTypeName) || string.IsNullOrEmpty(sourceItemId) || string.IsNullOrEmpty(relTypeName))
      {
        string message = _errorLookup.Lookup("PopulateRelationshipsGrid_WrongParameters");
        Core.Soap.SetErrorMessage(outDom, Core.FaultCodes.Aras_GeneralServerFault, message);
        return;
      }
      // Distinguish between a relationship type and
      // the database table which stores those relationships. relTypeID is a
      // relationship type so we need to find the actual table
      // Query for RelationshipType
      RelationshipTypeInfo relationshipInfo = _cacheRelationshipType.GetRelTypeInfo(CriteriaForRelationshipType.Name, relTypeName);
      var relTypeId = relationshipInfo.RelationshipId;
      var nameRelType = relationshipInfo.Name;
      // InstanceData is turned into the physical table name, which is later passed as
      // relationship_type in the related-item query.
      var theInstanceTableName = _database.InnDatabase.GetTableName(relationshipInfo.InstanceData);
      var theRelatedIdForRelType = relationshipInfo.RelatedId;
      var theRelatedTypeNameForRelType = relationshipInfo.RelatedItemTypeName;
      // -1 is written into the page and pagesize attributes when the request does not set them.
      long pagesize = -1;
      long page = -1;

      tmpElement = (XmlElement)rgElem.SelectSingleNode("pagesize");
      if (tmpElement != null)
      {
        // a pagesize over Integer.MaxValue is limited to Integer.MaxValue
        try
        {
          pagesize = Conversions.ToInteger(tmpElement.InnerText);
        }
        catch (OverflowException)
        {
          pagesize = int.MaxValue;
        }
      }

      tmpElement = (XmlElement)rgElem.SelectSingleNode("page");
      if (tmpElement != null)
      {
        // a page over Integer.MaxValue is limited to Integer.MaxValue
        try
        {
          page = Conversions.ToInteger(tmpElement.InnerText);
        }
        catch (OverflowException)
        {
          page = int.MaxValue;
        }
      }

      // RelatedTable for rg
      string select = "id, locked_by_id, related_id, source_id,";
      // Each column is appended as its name plus a comma, and the final comma is cut afterwards.
      // For example, props a and b give "id, locked_by_id, related_id, source_id,a,b".
      if (!string.IsNullOrEmpty(relTypeId))
      {
        if (selectOnlyThisRelshipProps != null && selectOnlyThisRelshipProps.Length != 0)
        {
          foreach (var selectOnlyThisRelPropName in selectOnlyThisRelshipProps)
          {
            string relPropName = selectOnlyThisRelPropName;
            select += relPropName;
            select += ",";
          }
        }
        else
        {
          // Without an explicit list, every property of the relationship ItemType is selected
          // except those flagged IsHidden2 or named in hiddenRelshipProps.
          var tmpPropInfo = _cacheItemType.GetItemType(CriteriaType.Id, relTypeId).GetProperties(_cacheProperties);

          foreach (var tmpRelProp in tmpPropInfo)
          {
            string relPropName = tmpRelProp.Name;
            if (tmpRelProp.IsHidden2)
              continue;
            if (Array.IndexOf(hiddenRelshipProps, relPropName) != -1)
              continue;

            select += relPropName;
            select += ",";
          }
        }

        select = select.Substring(0, select.Length - 1);
      }

      XmlDocument inpDom = Core.BaseXml.CreateNewXMLDocument();
      XmlDocument resultDom = Core.BaseXml.CreateNewXMLDocument();
      XmlDocument outDom2 = Core.BaseXml.CreateNewXMLDocument();

      inpDom.LoadXml("<Item/>");
      XmlElement relQueryItem = inpDom.DocumentElement;
      relQueryItem.SetAttribute("type", nameRelType);
      relQueryItem.SetAttribute("action", "get");
      relQueryItem.SetAttribute("related_expand", "0");
      relQueryItem.SetAttribute("pagesize", pagesize.ToString(CultureInfo.InvariantCulture));
      relQueryItem.SetAttribute("page", page.ToString(CultureInfo.InvariantCulture));
      relQueryItem.SetAttribute("select", select);
      // The source_id filter is a nested get of the source item by id, so only relationships under
      // that item are returned.
      XmlElement sourceIdElem = (XmlElement)relQueryItem.AppendChild(inpDom.CreateElement("source_id"));
      XmlElement sourceQueryItem = (XmlElement)sourceIdElem.AppendChild(inpDom.CreateElement("Item"));
      sourceQueryItem.SetAttribute("type", sourceItemTypeName);
      sourceQueryItem.SetAttribute("id", sourceItemId);
      sourceQueryItem.SetAttribute("action", "get");
      sourceQueryItem.SetAttribute("select", "id");

      resultDom.LoadXml("<Empty />");

      // get RelationshipType
      XmlElement context = (XmlElement)inpDom.SelectSingleNode("/Item");
      XmlElement afterRelFilter = null;
      XmlElement inpRelSubElem = null;
      // An empty related_id Item is prepared for related-item criteria. It is removed again below
      // if no criterion uses it.
      if (!string.IsNullOrEmpty(theRelatedIdForRelType))
      {
        inpRelSubElem = (XmlElement)context.AppendChild(inpDom.CreateElement("related_id"));
        afterRelFilter = (XmlElement)inpRelSubElem.AppendChild(inpDom.CreateElement("Item"));
      }
      XmlNodeList nodesCriteria = rgElem.SelectNodes("criteria/*");
      // not_rs_criteria stays true until some criterion targets the related item.
      bool not_rs_criteria = true;
      foreach (XmlElement el in nodesCriteria)
      {
        string propName = el.LocalName;
        // Each criteria element name ends in a separator and a one-letter target. For example,
        // cost_R gives sType R and property cost, which is set on the related filter. D targets
        // the relationship item itself, and any other letter reuses the previous target.
        string sType = propName.Substring(propName.Length - 1);
        propName = propName.Substring(0, propName.Length - 2);
        if (string.Equals(sType, "D", StringComparison.Ordinal))
        {
          inpRelSubElem = context;
        }
        else if (string.Equals(sType, "R", StringComparison.Ordinal))
        {
          inpRelSubElem = afterRelFilter;
          not_rs_criteria = false;
        }
        XmlItem.SetItemProperty(inpRelSubElem, propName, el.InnerText);
        string attValue = el.GetAttribute("condition");
        // A condition attribute on the criterion is copied onto the property element just created.
        if (!string.IsNullOrEmpty(attValue))
        {
          ((XmlElement)inpRelSubElem.SelectSingleNode(propName)).SetAttribute("condition", attValue);
        }
      }
      // Removes the whole related_id element so the query is not restricted by an empty related
      // Item.
      if (not_rs_criteria && (afterRelFilter != null))
      {
        context.RemoveChild(afterRelFilter.ParentNode);
      }

      // search RelationshipType:
      _getItem.GetItem(inpDom, resultDom);

      // check errors
      if (Core.Soap.HasNonZeroFault(resultDom))
      {
        // A fault replaces the output with the GetItem response and ends processing.
        Core.BaseXml.CopyXmlDocument(outDom, resultDom);
        return;
      }

      // Get 'RelatedItem' for RG
      XmlNodeList nodesResults = resultDom.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item[@type='" + nameRelType + "']");
      // The related items are fetched only when the RelationshipType has a related ItemType and at
      // least one relationship matched.
      if (!string.IsNullOrEmpty(theRelatedIdForRelType) && nodesResults.Count > 0) // RS exists
      {
        // take needed props for 'RelatedItem'
        select = "id,related_id,locked_by_id,source_id,";
        if (selectOnlyThisRelatedProps != null && selectOnlyThisRelatedProps.Length != 0)
        {
          foreach (var selectOnlyThisRelPropName in selectOnlyThisRelatedProps)
          {
            string relPropName = selectOnlyThisRelPropName;
            select += relPropName;
            select += ",";
          }
        }
        else
        {
          var oItemType1 = _cacheItemType.GetItemType(CriteriaType.Id, theRelatedIdForRelType);
          var tmpPropInfo = oItemType1.GetProperties(_cacheProperties);

          foreach (var tmpRelProp in tmpPropInfo)
          {
            string relPropName = tmpRelProp.Name;
            if (tmpRelProp.IsHidden2)
              continue;

            if (Array.IndexOf(hiddenRelatedProps, relPropName) != -1)
              continue;

            select += relPropName;
            select += ",";
          }
        }
        select = select.Substring(0, select.Length - 1);

        // make an aml
        inpDom.LoadXml("<Item/>");
        inpDom.DocumentElement.SetAttribute("type", theRelatedTypeNameForRelType);
        inpDom.DocumentElement.SetAttribute("action", "get");
        // One get returns the related items for all relationships under the source item. It
        // filters by source_id and relationship_type instead of a list of ids.
        inpDom.DocumentElement.SetAttribute("source_id", sourceItemId);
        inpDom.DocumentElement.SetAttribute("relationship_type", theInstanceTableName);
        inpDom.DocumentElement.SetAttribute("select", select);
        // add attribute
        if (!string.IsNullOrEmpty(select))
        {
          inpDom.DocumentElement.SetAttribute("select", select);
        }
        outDom2.LoadXml("<Empty />");
        _getItem.GetItem(inpDom, outDom2);

        // replace 'RelatedItem' part in every relationship
        foreach (XmlElement tmpRelElem in nodesResults)
        {
          string relId = Core.BaseXml.GetNodeElement(tmpRelElem, "related_id");
          if (!string.IsNullOrEmpty(relId))
          {
            tmpElement = (XmlElement)tmpRelElem.SelectSingleNode("related_id");
            if (tmpElement != null)
            {
              // Each relationship's related_id is matched to a returned item by type and id.
              // Relationships with no match keep their plain id.
              XmlElement tmpRelatedElemData = (XmlElement)outDom2.SelectSingleNode("//Result/Item[@type='" + theRelatedTypeNameForRelType + "' and @id='" + relId + "']");
              if (tmpRelatedElemData != null)
              {
                // The id text is cleared first so the imported full Item becomes the only content
                // of related_id.
                XmlItem.SetItemProperty(tmpRelElem, "related_id", string.Empty);
                tmpElement.AppendChild(tmpElement.OwnerDocument.ImportNode(tmpRelatedElemData, true));
              }
            }
          }

        }
      }

      // return rg data
      outDom.LoadXml(resultDom.OuterXml);
    }
  }
}
