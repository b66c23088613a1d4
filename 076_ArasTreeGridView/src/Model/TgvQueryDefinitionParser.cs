/*
 * Extends the query definition parser so that each new query definition built by the base class is
 * also kept in a property that callers can read afterward.
 */
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;

namespace Aras.TreeGridView.Model
{
    internal class TgvQueryDefinitionParser : QueryDefinitionParserExtended
    {
        internal Item LastGeneratedNewQueryDefinition { get; private set; }

        public TgvQueryDefinitionParser(IPropertiesProvider propertiesProvider, OnBeforeExecuteEvaluator onBeforeExecuteEvaluator)
          : base(propertiesProvider, onBeforeExecuteEvaluator) { }

        protected override Item GenerateNewQueryDefinition(Item itemDefinition)
        {
            // Each call overwrites the stored item, so it holds only the latest generated
            // definition, and stays null until this method first runs.
            LastGeneratedNewQueryDefinition = base.GenerateNewQueryDefinition(itemDefinition);
            return LastGeneratedNewQueryDefinition;
        }
    }
}
