using System.Collections.Generic;
using System.Xml;

#nullable enable
namespace Aras.QueryBuilder.Formatters
{
	internal class StructuredXml: StructuredBaseFormatter
	{
#if NET35
		private readonly Dictionary<QueryResultItem, List<XmlElement>> _resultXmlElementsByQRItem;
#else
		private readonly Dictionary<QueryResultItem, List<XmlElement>> _resultXmlElementsByQRItem;
#endif
		private readonly HashSet<XmlElement> _swapHashSet;
		internal StructuredXml(XmlElement resultElement, IGetItem getItem) : base(resultElement, getItem)
		{
			_resultXmlElementsByQRItem = new Dictionary<QueryResultItem, List<XmlElement>>();
			_swapHashSet = new HashSet<XmlElement>();
		}
		
		internal override void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
		{
			foreach (QueryResultItem item in nonRootItemWithChilds)
			{
				if (item.ChildItems.Count == 0)
				{
					continue;
				}
				
				List<XmlElement> parentXmlElements = _resultXmlElementsByQRItem[item];
				foreach (XmlElement parentXmlElement in parentXmlElements)
				{
					XmlElement? relationshipsElem = (XmlElement?)parentXmlElement.SelectSingleNode("Relationships");
					
					foreach (QueryResultItem childEntry in item.ChildItems)
					{
#if NET35
						List<XmlElement> childXmlElements = null;
#else
						List<XmlElement>? childXmlElements = null;
#endif
						XmlElement? xmlToCopyFrom = null;
						if (!_resultXmlElementsByQRItem.TryGetValue(childEntry, out childXmlElements))
						{
#if NET35
							childXmlElements = new List<XmlElement>();
#else
							childXmlElements = [];
#endif
							_resultXmlElementsByQRItem.Add(childEntry, childXmlElements);
						}
						
						if (childEntry.QueryItem.IsFiltering)
						{
							_swapHashSet.Clear();
							_swapHashSet.UnionWith(childXmlElements);
							_swapHashSet.UnionWith(parentXmlElements);
							childXmlElements = [.. _swapHashSet];
							_resultXmlElementsByQRItem[childEntry] = childXmlElements;

							_swapHashSet.Clear();
						}
						else
						{
							if (childXmlElements.Count > 0)
							{
								xmlToCopyFrom = (XmlElement)_resultXmlElementsByQRItem[childEntry][0].CloneNode(true);
							}
							else
							{
								xmlToCopyFrom = childEntry.PrepareForXml();
							}
							
							if (relationshipsElem == null)
							{
								relationshipsElem = _resultElement.OwnerDocument.CreateElement("Relationships");
								relationshipsElem = (XmlElement)parentXmlElement.AppendChild(relationshipsElem);
							}
							
							xmlToCopyFrom = (XmlElement)relationshipsElem.AppendChild(xmlToCopyFrom);

							_resultXmlElementsByQRItem[childEntry].Add(xmlToCopyFrom);
						}
					}
				}
			}
		}

		internal override void FlushRoot(QueryResultItem rootItemWithoutChilds)
		{
			XmlElement? itemContainer = null;
			if (rootItemWithoutChilds.QueryItem.IsFiltering)
			{
				itemContainer = _resultElement;
			}
			else
			{
				itemContainer = rootItemWithoutChilds.PrepareForXml();
				itemContainer = (XmlElement)_resultElement.AppendChild(itemContainer);
			}

#if NET35
			List<XmlElement> containers = new List<XmlElement>(1) { itemContainer };
#else
			List<XmlElement> containers = [itemContainer];
#endif
			_resultXmlElementsByQRItem.Add(rootItemWithoutChilds, containers);
		}
	}
}
