using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core.QueryBuilder;

#nullable enable
namespace Aras.QueryBuilder.Formatters
{
	internal static class QueryResultItemExtensions
	{
		internal static XmlElement PrepareForXml(this QueryResultItem resultItem)
		{
			QueryItem queryItem = resultItem.QueryItem;
			XmlElement itemContainer = resultItem.ItemContainer;
			XmlAttributeCollection attributes = itemContainer.Attributes;
			attributes.RemoveAll();
			XmlAttribute newAttribute = itemContainer.OwnerDocument.CreateAttribute("alias");
			newAttribute.Value = queryItem.Alias;
			attributes.Append(newAttribute);
#if NET35
			List<XmlNode> nodesToDelete = new List<XmlNode>();
#else
			List<XmlNode> nodesToDelete = new List<XmlNode>();
#endif
#if NET35
			List<XmlAttribute> propertyAttributesToDelete = new List<XmlAttribute>();
#else
			List<XmlAttribute> propertyAttributesToDelete = new List<XmlAttribute>();
#endif

			foreach (XmlNode node in itemContainer.ChildNodes)
			{
				if (!queryItem.SelectPropertyNames.Contains(node.Name))
				{
					nodesToDelete.Add(node);
				}
				else
				{
					propertyAttributesToDelete.Clear();

					XmlAttributeCollection propertyAttributes = node.Attributes;

					foreach (XmlAttribute propertyAttribute in propertyAttributes)
					{
						if (!PropertyAttributeWhitelist.Contains(propertyAttribute.Name))
						{
							propertyAttributesToDelete.Add(propertyAttribute);
						}
					}

					foreach (XmlAttribute propertyAttribute in propertyAttributesToDelete)
					{
						propertyAttributes.Remove(propertyAttribute);
					}
				}
			}

			foreach (XmlNode nodeToDelete in nodesToDelete)
			{
				itemContainer.RemoveChild(nodeToDelete);
			}

			if (queryItem.SelectPropertyNames.Contains("QB_query_reference_path"))
			{
				XmlElement queryReferencePathElement = itemContainer.OwnerDocument.CreateElement("QB_query_reference_path");
				queryReferencePathElement.InnerText = resultItem.ExecutionPath.GetPath();
				itemContainer.AppendChild(queryReferencePathElement);
			}

			if (queryItem.SelectPropertyNames.Contains("QB_query_reference_ref_id"))
			{
				XmlElement queryReferenceRefIdElement = itemContainer.OwnerDocument.CreateElement("QB_query_reference_ref_id");
				queryReferenceRefIdElement.InnerText = resultItem.GetParentQueryReferenceRefId();
				itemContainer.AppendChild(queryReferenceRefIdElement);
			}

			return itemContainer;
		}

		internal static string GetParentQueryReferenceRefId(this QueryResultItem resultItem)
		{
			return resultItem.ExecutionPath.GetPathSegments().LastOrDefault() ?? string.Empty;
		}

		internal static IQueryBuilderItemPropertiesContainer CreateItemPropertiesContainer(this QueryResultItem resultItem, string qbSpecialPropertiesErrorMessage)
		{
			QueryBuilderItemPropertiesContainer itemPropertiesContainer = new QueryBuilderItemPropertiesContainer(resultItem.QueryItem.Alias, qbSpecialPropertiesErrorMessage);

			IReadOnlyCollection<string> queryItemSelectPropertyNames = resultItem.QueryItem.SelectPropertyNames;

			foreach (XmlNode resultItemChildNode in resultItem.ItemContainer.ChildNodes)
			{
				if (queryItemSelectPropertyNames.Contains(resultItemChildNode.Name))
				{
					string? propertyValue = resultItemChildNode.Attributes["is_null"]?.Value == "1" ? null : resultItemChildNode.InnerText;

					itemPropertiesContainer.SetPropertyValue(resultItemChildNode.Name, propertyValue);

					string? propertyKeyedName = resultItemChildNode.Attributes["keyed_name"]?.Value;

					itemPropertiesContainer.SetPropertyKeyedName(resultItemChildNode.Name, propertyKeyedName);
				}
			}

			return itemPropertiesContainer;
		}

		private static readonly HashSet<string> PropertyAttributeWhitelist = new HashSet<string>()
		{
			"keyed_name",
			"is_null",
		};
	}
}
