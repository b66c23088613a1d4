/*
 * Parses an XSD file from disk into an XmlSchema and turns every problem into an
 * XmlSchemaValidationError instead of an exception. The caller gets a schema, a list of reasons it
 * failed, or both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Aras.Client
{
    class FileSchemaReadProvider : ISchemaReadProvider
    {
        private readonly string _filePath;

        internal FileSchemaReadProvider(string filePath)
        {
            _filePath = filePath;
        }

        public XmlSchema ReadSchema(out IList<XmlSchemaValidationError> errorList)
        {
            errorList = new List<XmlSchemaValidationError>();
            // The StreamReader only opens the file, and the XML reader consumes its BaseStream. A
            // missing path throws here rather than landing in the error list.
            using (var reader = new StreamReader(_filePath))
            {
                var settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema
                                            | XmlSchemaValidationFlags.ReportValidationWarnings;
                using(XmlReader mstReader = XmlReader.Create(reader.BaseStream, settings))
                {
                    XmlSchema xmlSchema = null;
                    // An out parameter cannot be captured by a lambda, so this local refers to the
                    // same list and is what the handler adds to.
                    var outErrorList = errorList;
                    try
                    {
                        xmlSchema = XmlSchema.Read(mstReader, (sender, e) => outErrorList.Add(XmlSchemaValidationError.Create(e.Exception, e.Severity)));
                    }
                    catch (XmlException exc)
                    {
                        // After an XmlException the method returns null together with this entry,
                        // which carries the line and position of the failure.
                        errorList.Add(XmlSchemaValidationError.Create(exc));
                    }
                    return xmlSchema;
                }
            }
        }
    }
}
