using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.Server.Core
{
    /// <summary>
    /// Checks the implementation query of an item attribute definition's derived relationship and
    /// gives the error messages it finds.
    /// </summary>
    internal interface IItemAttributeDefinitionDrImplementationQueryValidator
    {
        IReadOnlyCollection<string> Validate(QueryDefinition queryDefinition);
    }
}
