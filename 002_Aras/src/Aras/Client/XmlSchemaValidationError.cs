/*
 * Serializable record of one schema, compilation or XML problem, with its message, severity text,
 * position and category. Factory methods build it from an XmlSchemaException with a given severity
 * or Error, or from an XmlException, which is always an Error of category Xml.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace Aras.Client
{
    sealed class XmlSchemaValidationError
    {
        /// <summary>
        /// Error message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Severity: Error, Warning
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Line numbers are taken as the exception reports them, and its LinePosition is stored as
        /// ColumnNumber.
        /// </summary>
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }

        /// <summary>
        /// Type of validation error: Schema, Compilation, Xml
        /// </summary>
        public string ValidationType { get; set; } = XmlValidationType.Schema;

        /// <summary>
        /// Creates error object by XmlSchemaException object received from schema validation
        /// </summary>
        internal static XmlSchemaValidationError Create(XmlSchemaException schemaException, XmlSeverityType severityType)
        {
            // Severity is the enum name, so it reads Error or Warning, and the category is set to
            // Schema explicitly.
            if (schemaException == null) throw new ArgumentNullException("schemaException");
            return
                new XmlSchemaValidationError
                    {
                        Message = schemaException.Message,
                        LineNumber = schemaException.LineNumber,
                        ColumnNumber = schemaException.LinePosition,
                        Severity = severityType.ToString(),
                        ValidationType = XmlValidationType.Schema
                    };
        }

        /// <summary>
        /// Creates error object with Error severity by XmlSchemaException object
        /// </summary>
        internal static XmlSchemaValidationError Create(XmlSchemaException schemaException)
        {
            // An XmlSchemaException alone carries no severity, so this overload records it as
            // Error.
            return Create(schemaException, XmlSeverityType.Error);
        }

        /// <summary>
        /// Creates error object by XmlException object received from xml parsing
        /// </summary>
        internal static XmlSchemaValidationError Create(XmlException xmlException)
        {
            // Parse failures have no severity of their own, so the text Error and the Xml category
            // are fixed here.
            if (xmlException == null) throw new ArgumentNullException("xmlException");
            return
                new XmlSchemaValidationError
                    {
                        Message = xmlException.Message,
                        LineNumber = xmlException.LineNumber,
                        ColumnNumber = xmlException.LinePosition,
                        Severity = "Error",
                        ValidationType = XmlValidationType.Xml
                    };
        }
    }
}
