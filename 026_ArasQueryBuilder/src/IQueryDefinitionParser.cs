using Aras.IOM;
using Aras.QueryBuilder.DataModel;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Class for converting IOM Item qry_QueryDefinition to corresponding <see cref="DataModel.QueryDefinition"/>
    /// </summary>
    public interface IQueryDefinitionParser
    {
        /// <summary>
        /// Method that builds <see cref="DataModel.QueryDefinition"/> from <see cref="IOM.Item"/> qry_QueryDefinition
        /// </summary>
        /// <param name="itemDefinition">
        /// Instance of queryDefinition <see cref="IOM.Item"/>
        /// </param>
        /// <returns>
        /// Instance of corresponding <see cref="DataModel.QueryDefinition"/>
        /// </returns>
        QueryDefinition Parse(Item itemDefinition);
    }
}
