/*
 * Declares the processor that turns a view definition, arguments and item query builder into a
 * root tree row, plus flat-XML map options.
 */
namespace Aras.TreeGridView
{
    using Aras.QueryBuilder;

    internal interface ITreeGridViewProcessor
    {
        Model.TreeRow ProcessTreeGridViewDefinition(Model.GenerateViewArguments args, Model.TreeGridViewDefinition viewDefinition, IGetItem getItemQueryBuilder);
    }

    internal enum TgvFlatXmlMapOption
    {
        None,
        TopOrChild,
        Join
    }

}
