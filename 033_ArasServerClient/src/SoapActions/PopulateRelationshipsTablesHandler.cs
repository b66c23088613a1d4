/*
 * Gathers the relationship tables of every RelationshipType defined for an ItemType. For each type
 * it copies the request, adds that type's relTypeID to the table element and runs a
 * PopulateRelationshipsTable action. The returned Result text is appended as a CDATA section under
 * a tables element in the SOAP body.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class PopulateRelationshipsTablesHandler : IActionHandler<PopulateRelationshipsTables>
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly IActionProcessor _actionProcessor;

    public PopulateRelationshipsTablesHandler(
      ICacheItemType cacheItemType,
      ICacheRelationshipType cacheRelationshipType,
      IActionProcessor actionProcessor)
    {
      _cacheItemType = cacheItemType;
      _cacheRelationshipType = cacheRelationshipType;
      _actionProcessor = actionProcessor;
    }

    public void Invoke(PopulateRelationshipsTables action)
    {
      XmlDocument inDom = action.InDom;
      XmlDocument outDom = action.OutDom;
      XmlElement resultSoapBodyNode = Core.Soap.MakeBordersImplementation(outDom);
      // The tables element becomes the parent of every CDATA section appended below.
      resultSoapBodyNode = (XmlElement)resultSoapBodyNode.AppendChild(outDom.CreateElement("tables"));


      XmlDocument inDoc = Core.BaseXml.CreateNewXMLDocument();

      // The request is kept as text so each iteration reloads an untouched copy and never carries
      // over a previous relTypeID.
      string fullInpDomAsString = inDom.OuterXml;
      XmlNode tableElem = inDom.SelectSingleNode("//table");

      // edition of body in order to use populateRelationshipsTable
      XmlDocument tempDom = Core.BaseXml.CreateNewXMLDocument();
      XmlNode tempEditedBody = Core.Soap.MakeBordersImplementation(tempDom);
      tempEditedBody.AppendChild(tempDom.CreateElement("tables"));


      // search all relTypes for this item type
      string itemTypeName = tableElem.SelectSingleNode("type").InnerText;

      ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);

      // A null list leaves the output with an empty tables element.
      List<RelationshipTypeInfo> relTypes = _cacheRelationshipType.GetRelTypesList(itemTypeInfo.Id, false);
      if (relTypes != null)
      {
        for (int i = 0; i < relTypes.Count; i++)
        {
          RelationshipTypeInfo tmpRelType = relTypes[i];
          // add tabbar-tables to output
          inDoc.LoadXml(fullInpDomAsString);
          tableElem = inDoc.SelectSingleNode("//table");
          XmlNode rgDom = tableElem.AppendChild(inDoc.CreateElement("relTypeID"));
          rgDom.InnerText = tmpRelType.Id;
          _actionProcessor.Process(new PopulateRelationshipsTable(inDoc, tempDom));

          // The first fault stops the loop and replaces the whole output, discarding any tables
          // already collected.
          if (Core.Soap.HasAnyFault(tempDom))
          {
            // return error
            Core.BaseXml.CopyXmlDocument(outDom, tempDom);
            return;
          }

          tableElem = tempDom.SelectSingleNode("//Result");
          // The InnerText of the Result node is stored as CDATA, so any markup it contains is kept
          // as text.
          resultSoapBodyNode.AppendChild(outDom.CreateCDataSection(tableElem.InnerText));
        }
      }
    }
  }
}
