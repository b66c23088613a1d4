/*
 * Declares building a web service's EDM model from its schema definition and name.
 */
using Microsoft.AspNetCore.OData.Edm;
using Microsoft.OData.Edm;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.ConfigurableWebServices;

internal interface IEdmModelBuilder
{
    IEdmModel BuildEdmModel(SchemaDefinition schemaDefinition, string wsName);
}
