/*
 * Parses an XSD held in a string into an XmlSchema. Validation events and parse failures become
 * XmlSchemaValidationError entries rather than exceptions, mirroring the file-based provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Aras.Client
{
    class StringSchemaReadProvider : ISchemaReadProvider
    {
        private readonly string _schemaXml;

        internal StringSchemaReadProvider(string schemaXml)
        {
            _schemaXml = schemaXml;
        }

        public XmlSchema ReadSchema(out IList<XmlSchemaValidationError> errorList)
        {
            errorList = new List<XmlSchemaValidationError>();
            using (var strReader = new StringReader(_schemaXml))
            {
                var settings = new XmlReaderSettings();
                // Inline schema processing and warnings are turned on, so warnings also reach the
                // handler and end up in the list with their severity.
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema
                                            | XmlSchemaValidationFlags.ReportValidationWarnings;
                using(XmlReader reader = XmlReader.Create(strReader, settings))
                {
                    XmlSchema xmlSchema = null;
                    // Alias of the out list, because a lambda cannot capture an out parameter;
                    // both names point to one list.
                    var outErrorList = errorList;
                    try
                    {
                        xmlSchema = XmlSchema.Read(reader, (sender, e) => outErrorList.Add(XmlSchemaValidationError.Create(e.Exception, e.Severity)));
                    }
                    catch (XmlException exc)
                    {
                        // A malformed string ends parsing, so null is returned with this single
                        // Xml-category entry.
                        errorList.Add(XmlSchemaValidationError.Create(exc));
                    }
                    return xmlSchema;
                }
            }
        }
    }
}
