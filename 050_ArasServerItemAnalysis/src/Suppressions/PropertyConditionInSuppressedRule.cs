/*
 * Suppression rule that places both the template and the checked condition inside IN (...) of one
 * fixed query before their tokens are compared.
 */
using System.Diagnostics;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    [DebuggerDisplay("Category = {Category}, Template = {PropertyConditionTemplateSql}")]
    internal class PropertyConditionInSuppressedRule : PropertyConditionSuppressedRule
    {
        public PropertyConditionInSuppressedRule(string conditionTemplate)
            : base(conditionTemplate)
        {
        }

        protected override string PropertyConditionSqlKey
        {
            get { return "PropertyConditionInSqlKey"; }
        }

        protected override string SqlCommandPrefix
        {
            // The parentheses come from the prefix, so a template of @ParametersList matches a
            // value list such as 1, 2, 3.
            get { return "SELECT * FROM [USERS] WHERE [ID] IN ({0})"; }
        }

        public override string Category
        {
            get { return "ConditionInProperty"; }
        }
    }
}
