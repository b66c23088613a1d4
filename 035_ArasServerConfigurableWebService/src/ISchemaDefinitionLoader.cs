/*
 * Declares loading a web service's schema definition by its name and version number.
 */
using System.Security;
using System.Text.Json;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.ConfigurableWebServices.Exceptions;

namespace Aras.Server.ConfigurableWebServices;

internal interface ISchemaDefinitionLoader
{
    SchemaDefinition LoadSchemaDefinition(string webServiceName, int webServiceVersion);
}
