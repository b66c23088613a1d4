/*
 * Category names for XmlSchemaValidationError.ValidationType. Each property returns its own name,
 * so Compilation gives the text Compilation, and the JSON sent to the client carries these exact
 * strings.
 */
using System.Xml.Schema;

namespace Aras.Client
{
    static class XmlValidationType
    {
        /// <summary>
        /// Describes Xml errors
        /// </summary>
        public static string Xml => nameof(Xml);

        /// <summary>
        /// Represents schema validation error
        /// </summary>
        public static string Schema => nameof(Schema);

        /// <summary>
        /// Represents schema compilation error or warning
        /// Compilation and Schema are different. Sometimes Xml schema is Ok, but on compilation there are errors.
        /// </summary>
        public static string Compilation => nameof(Compilation);
    }
}
