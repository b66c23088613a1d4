/*
 * Contract for running a named schema action on string request fields and returning a serializable
 * result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using Newtonsoft.Json;

namespace Aras.Client
{
    interface IXmlSchemaHelper
    {
        object ProcessAction(string actionName, IDictionary<string, string> actionData);
    }
}
