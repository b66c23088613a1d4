using System.Xml;

namespace Aras.Server.Core
{
	public static class XmlDocumentExtensions
	{
		/// <summary>The document as text, as it stands (its declaration only when it has one).</summary>
		public static string XmlDocumentToString(this XmlDocument document) => document.OuterXml;
	}
}
