/*
 * Produces a request processor that lists the content types linked to a given document item type
 * id in cmf_ContentType. The returned function ignores its soapAction and request arguments. It
 * answers with a Result/Item document holding the type id plus comma-joined ids and names.
 */
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal class ContentTypeByDocumentItemTypeRequestHelper
    {
        public static Func<string, XmlDocument, XmlDocument> ContentTypeByDocumentItemTypeRequestProcessor(IInnovatorDatabase database, string docTypeId)
        {
            return (soapAction, requestDom) =>
            {
                var parameters = new InnovatorDBCommandParameterCollection
                {
                    { "@linked_item_type", InnovatorDataType.String, docTypeId }
                };
                // Rows come sorted by keyed_name and then id, so the nth id and the nth name
                // belong to the same row.
                var ds = database.ExecuteSelectCommand(
                    "SELECT id, keyed_name FROM cmf_ContentType AS t WHERE linked_item_type = @linked_item_type ORDER BY keyed_name, id",
                    parameters);

                var doc = new XmlDocument();

                var result = doc.CreateElement("Result");
                doc.AppendChild(result);

                var ids = new List<string>();
                var names = new List<string>();

                while (!ds.Eof)
                {
                    ids.Add(ds["id"].ToString());
                    // Commas in names become spaces, so splitting the joined names on commas
                    // yields as many entries as ids. For example, keyed name A,B is sent as A B.
                    names.Add(ds["keyed_name"].ToString().Replace(",", " ", StringComparison.Ordinal));

                    ds.MoveNext();
                }

                var item = doc.CreateElement("Item");
                result.AppendChild(item);
                AddProperty(item, "linked_item_type", docTypeId);
                // With no rows, ids holds Guid.Empty without dashes instead of an empty string,
                // while names stays empty.
                AddProperty(item, "ids", ids.Count > 0 ? string.Join(",", ids) : Guid.Empty.ToString().Replace("-", string.Empty, StringComparison.Ordinal));
                AddProperty(item, "names", string.Join(",", names));

                return doc;
            };
        }

        private static void AddProperty(XmlElement item, string name, string value)
        {
            var element = item.OwnerDocument.CreateElement(name);
            element.InnerText = value;
            item.AppendChild(element);
        }
    }
}
