/*
 * Writes an EDM model into a string as indented CSDL XML, the form a $metadata document takes.
 * When TryWriteCsdl reports errors, they are joined one per line into an
 * InvalidOperationException. The nested StringWriter subclass reports UTF-8 as its encoding, so
 * the XML declaration names utf-8 instead of StringWriter's default UTF-16.
 */
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Microsoft.OData.Edm.Validation;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Aras.Server.ConfigurableWebServices
{
    internal class EdmModelSerializer : IEdmModelSerializer
    {
        public string Serialize(IEdmModel edmModel)
        {
            var stringWriter = new StringWriterWithEncoding(Encoding.UTF8);
            var xmlWriterSettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };

            using (var textWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
            {
                if (!CsdlWriter.TryWriteCsdl(edmModel, textWriter, CsdlTarget.OData, out IEnumerable<EdmError> errors))
                {
                    var stringBuilder = new StringBuilder();
                    foreach (var error in errors)
                    {
                        stringBuilder.AppendLine(error.ToString());
                    }

                    throw new System.InvalidOperationException($"Failed to serialize Edm Model: {stringBuilder}");
                }
            }

            // The string is read only after the using block disposes the XmlWriter, because
            // disposal flushes its remaining output into stringWriter.
            return stringWriter.ToString();
        }

        private class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding _encoding;

            public StringWriterWithEncoding(Encoding encoding)
            {
                _encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return _encoding; }
            }
        }
    }
}
