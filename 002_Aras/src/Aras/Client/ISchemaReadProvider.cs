/*
 * Reads an XML schema and returns its validation errors through the out list.
 */
using System.Collections.Generic;
using System.Xml.Schema;

namespace Aras.Client
{
    internal interface ISchemaReadProvider
    {
        XmlSchema ReadSchema(out IList<XmlSchemaValidationError> errorList);
    }
}
