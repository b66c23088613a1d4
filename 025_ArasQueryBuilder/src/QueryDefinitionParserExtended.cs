/*
 * Extends parsing with an OnBeforeExecute step: the evaluator may return a replacement definition
 * item, and when it returns null the base parser generates the new definition instead.
 */
using Aras.QueryBuilder.DataModel;
using Aras.IOM;

namespace Aras.QueryBuilder;

internal class QueryDefinitionParserExtended : QueryDefinitionParser
{
    private readonly OnBeforeExecuteEvaluator _onBeforeExecuteEvaluator;

    public QueryDefinitionParserExtended(IPropertiesProvider propertiesProvider, OnBeforeExecuteEvaluator onBeforeExecuteEvaluator)
    : base(propertiesProvider)
    {
        _onBeforeExecuteEvaluator = onBeforeExecuteEvaluator;
    }

    protected override Item GenerateNewQueryDefinition(Item itemDefinition)
    {
        var derivedItemDefinition = _onBeforeExecuteEvaluator.Evaluate(itemDefinition);

        return derivedItemDefinition ?? base.GenerateNewQueryDefinition(itemDefinition);
    }
}
