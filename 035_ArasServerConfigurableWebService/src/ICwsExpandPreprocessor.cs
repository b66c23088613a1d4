/*
 * Declares the step that gives a get request a default select when its OData rules have none.
 */
using System.Linq;
using Aras.Server.Core;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsExpandPreprocessor
{
    void AddDefaultSelectIfEmptyOnGet(IODataRules odataRules, TypeDefinition typeDefinition, SchemaDefinition schemaDefinition);
}
