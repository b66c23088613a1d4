using System.Collections.Generic;
using System.Xml;

#nullable enable
namespace Aras.QueryBuilder.Formatters
{
	internal abstract class StructuredBaseFormatter: BaseFormatter
	{
		/// <summary>
		/// Element that contains query result items.
		/// </summary>
		protected readonly XmlElement _resultElement;
		internal StructuredBaseFormatter(XmlElement resultElement, IGetItem getItem) : base(getItem)
		{
			_resultElement = resultElement;
		}
		
		internal override List<XmlElement> Import(XmlDocument getItemResult)
		{
#if NET35
			List<XmlElement> resultXmlElements = new List<XmlElement>();
#else
			List<XmlElement> resultXmlElements = [];
#endif
			foreach (XmlElement xmlElement in SelectItemNodes(getItemResult))
			{
				XmlElement importedXmlElement = (XmlElement)_resultElement.OwnerDocument.ImportNode(xmlElement, true);
				resultXmlElements.Add(importedXmlElement);
			}

			return resultXmlElements;
		}
	}
}
