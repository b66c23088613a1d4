/*
 * Walks a query definition tree in post-order, so every part is visited after the parts below it.
 * For a definition whose root item has a reference R to a child item C, the visits come in the
 * order C, R, root item, definition. Each concrete visitor supplies the action taken for each of
 * the three node kinds.
 */
namespace Aras.QueryBuilder.DataModel
{
    internal static class QueryDefinitionTraverseExtension
    {
        public static void Accept(this QueryItem queryItem, QueryDefinitionVisitor visitor)
        {
            // All outgoing references and their subtrees are handled before the item itself.
            foreach (var query in queryItem.OutgoingReferences)
            {
                query.Accept(visitor);
            }
            visitor.Visit(queryItem);
        }

        public static void Accept(this QueryReference queryReference, QueryDefinitionVisitor visitor)
        {
            queryReference.ChildQueryItem.Accept(visitor);
            visitor.Visit(queryReference);
        }

        public static void Accept(this QueryDefinition queryDefinition, QueryDefinitionVisitor visitor)
        {
            queryDefinition.QueryItem.Accept(visitor);
            visitor.Visit(queryDefinition);
        }
    }

    internal abstract class QueryDefinitionVisitor
    {
        public abstract void Visit(QueryItem queryItem);
        public abstract void Visit(QueryReference queryReference);
        public abstract void Visit(QueryDefinition queryDefinition);
    }
}
