/*
 * Two helpers for the item access report. One writes a report into a given XmlDocument by
 * serializing it with DataContractSerializer into an in-memory stream and reading it back. The
 * other builds a report Identity from an item property that holds an identity reference.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Extensions;

using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

internal static class ItemAccessReportExtensions
{
    internal static void SerializeToXmlDocument(this Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models.ItemAccessReport report, XmlDocument document)
    {
        var serializer = new DataContractSerializer(report.GetType());

        using (var stream = new MemoryStream())
        {
            using (var xmlWriter = XmlWriter.Create(stream))
            {
                serializer.WriteObject(xmlWriter, report);
                // Flushing before the rewind makes sure every serialized byte is in the stream;
                // without it the reader could see truncated XML.
                xmlWriter.Flush();

                stream.Position = 0;

                using (var xmlReader = XmlReader.Create(stream))
                {
                    // XmlDocument.Load replaces whatever content the document already held.
                    document.Load(xmlReader);
                }
            }
        }
    }

    internal static Identity GetReportIdentity(this Aras.IOM.Item item, string identityPropertyName)
    {
        // The id is the property value itself, while the name and type come from its keyed_name
        // and type attributes.
        return new Identity
        {
            Id = item.getProperty(identityPropertyName),
            Name = item.getPropertyAttribute(identityPropertyName, "keyed_name"),
            Type = item.getPropertyAttribute(identityPropertyName, "type")
        };
    }
}
