using Aras.QueryBuilder;

namespace Aras.Server.Core
{
    /// <summary>
    /// Parses the implementation query of a derived relationship into a query definition.
    /// </summary>
    internal interface IImplementationQueryParser
    {
        QueryDefinition Parse(string implementationQuery);
    }
}
