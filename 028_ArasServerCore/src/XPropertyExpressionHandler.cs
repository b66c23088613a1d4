using System.Reflection;
using System.Linq.Expressions;

namespace Aras.Server.Core
{
    namespace AccessControl.Mandatory.CSharpExpressions
    {
        internal class XPropertyExpressionHandler : IXPropertyExpressionHandler
        {

            /// <summary>
            /// Handles XProperty expressions with presence check.
            /// </summary>
            /// <param name="originalLambdaExpression">
            /// Expression should check if output value of getPropertyValueExpression is false or true.
            /// For example expression (current_item.test == nil or current_item.test) will return false in following cases:
            /// current_item.ItemXProperties.ContainsKey("test") == false,
            /// current_item.ItemXProperties.ContainsKey("test") == true and current_item.ItemXProperties["test"] == nil,
            /// current_item.ItemXProperties.ContainsKey("test") == true and current_item.ItemXProperties["test"] == "array of xml_type string".
            /// In this case whole expression will return false always if "test" is_not_null and kf_help_id is not defined XProperty on ItemType table.
            /// </param>
            /// <param name="getPropertyValueExpression">
            /// Should be an expression with UnaryExpression type, with IndexExpression object (current_item.ItemXProperties['test']).
            /// NOTE: in most cases in system IndexExpressions with key 'kf_help_id' is used due to all items has this XProperty on their ItemTypes.
            /// </param>

            public Expression HandleExpressionWithCheckXPropertyPresence(Expression originalLambdaExpression, Expression getPropertyValueExpression)
            {
                // Only matches a conversion applied to an ItemXProperties index lookup; any other
                // expression is returned unchanged.
                if (getPropertyValueExpression is UnaryExpression unaryExpression)
                {
                    if (unaryExpression.Operand is IndexExpression indexExpression)
                    {
                        // An absent key makes the result null (unknown) and the lookup is skipped,
                        // so the indexer never throws for a missing extended property.
                        if (indexExpression.Object is MemberExpression memberExpression && memberExpression.Member.Name == "ItemXProperties")
                            return Expression.Condition(Expression.Call(memberExpression, typeof(IReadOnlyDictionary<string, object>).GetMethod("ContainsKey"), indexExpression.Arguments),
                                originalLambdaExpression,
                                Expression.Constant(null, typeof(bool?)));
                    }
                }

                return originalLambdaExpression;

            }
        }
    }
}
