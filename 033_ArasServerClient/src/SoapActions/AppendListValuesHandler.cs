/*
 * Fills two string buffers for a list-typed property: the cached list's relationship rows wrapped
 * as a raw List item XML, and a string of listitem options. The options string can start with a
 * blank entry. Neither buffer changes when the property's data source has no cached list.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Text;
using System.Xml;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class AppendListValuesHandler : IActionHandler<AppendListValues>
  {
    private readonly ICacheList _cacheList;
    private readonly IGetItem _getItem;

    public AppendListValuesHandler(
      ICacheList cacheList,
      IGetItem getItem)
    {
      _cacheList = cacheList;
      _getItem = getItem;
    }

    public void Invoke(AppendListValues action)
    {
      PropertyInfo prop = action.Prop;
      StringBuilder lists = action.Lists;
      StringBuilder xml = action.ListsXML;
      ListInfo listInfo = _cacheList.GetList(prop.DataSource);
      if (listInfo == null)
      {
        return;
      }
      XmlElement[] relationships;
      // Filter lists take relationships of any type and also fetch the filter column, while other
      // lists take only regular relationships without it.
      if (prop.DataType == InnovatorDataType.FilterList)
      {
        relationships = listInfo.GetRelationships(
          ListInfo.TypeOfRelationship.Any,
          "sort_order,value,label,filter",
          _getItem);
      }
      else
      {
        relationships = listInfo.GetRelationships(
          ListInfo.TypeOfRelationship.Regular,
          "sort_order,value,label",
          _getItem);
      }
      // The List item is tagged with the data source id and holds each relationship's full XML
      // unchanged.
      xml.Append("<Item type='List' id='");
      xml.Append(prop.DataSource);
      xml.Append('\'');
      xml.Append("><Relationships>");
      foreach (XmlElement element in relationships)
      {
        xml.Append(element.OuterXml);
      }
      xml.Append("</Relationships></Item>");
      // Every property except a Boolean one gets an empty option ahead of the list values.
      if (prop.DataType != InnovatorDataType.Boolean)
      {
        lists.Append("<listitem value='' label=''/>");
      }
      foreach (XmlElement relationship in relationships)
      {
        string value = BaseXml.GetNodeElement(relationship, "value");
        string label = BaseXml.GetNodeElement(relationship, "label");
        // A null or empty label falls back to the value, e.g. value "A" with label "" yields
        // <listitem value="A" label="A"/>.
        if (string.IsNullOrEmpty(label))
        {
          label = value;
        }
        // Values and labels are escaped here, unlike the raw relationship XML in the other buffer.
        lists.Append("<listitem value=\"");
        lists.Append(BaseXml.EscapeXml(value));
        lists.Append("\" label=\"");
        lists.Append(BaseXml.EscapeXml(label));
        lists.Append("\"/>");
      }
    }
  }
}
