/*
 * Suppression rule that puts both the template and the checked condition after BETWEEN in one
 * fixed query, so a template such as @Parameter AND @Parameter can match a BETWEEN condition with
 * two constants.
 */
using System.Diagnostics;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    [DebuggerDisplay("Category = {Category}, Template = {PropertyConditionTemplateSql}")]
    internal class PropertyConditionBetweenSuppressedRule : PropertyConditionSuppressedRule
    {
        public PropertyConditionBetweenSuppressedRule(string conditionTemplate)
            : base(conditionTemplate)
        {
        }

        protected override string PropertyConditionSqlKey
        {
            // Differs from the IN rule's key, so each rule caches its own parse in the violation's
            // bag.
            get { return "PropertyConditionBetweenSqlKey"; }
        }

        protected override string SqlCommandPrefix
        {
            get { return "SELECT * FROM [USERS] WHERE [ID] BETWEEN {0}"; }
        }

        public override string Category
        {
            get {return "ConditionBetweenProperty" ;}
        }
    }
}
