/*
 * Base for suppression rules that compare the condition text of a violation with a template. Both
 * strings are put into the subclass's SQL prefix and parsed the same way, and the token streams
 * are then compared, with parameters in the template standing for constants. The template is
 * parsed once at construction and must parse without errors. The violation's text is parsed on
 * first use and cached in its property bag under the subclass key, so rules that share a key parse
 * it once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    [DebuggerDisplay("Category = {Category}, Template = {_propertyConditionTemplateSql}")]
    internal abstract class PropertyConditionSuppressedRule : ISuppressedRule
    {
        protected readonly IgnoreParametersSqlFragmentEqualityComparer QueryToTemplateEqualityComparer;

        #region Constructors

        protected PropertyConditionSuppressedRule(string conditionTemplate)
        {
            // Empty strings are rejected with ArgumentNullException, just as null is.
            if (string.IsNullOrEmpty(conditionTemplate))
            {
                throw new ArgumentNullException("conditionTemplate");
            }

            // Must be set before ParseTemplate, which reads it; ParseTemplate also calls the
            // abstract SqlCommandPrefix, so overrides cannot rely on state from a subclass
            // constructor.
            _propertyConditionTemplateSql = conditionTemplate;
            TSqlFragment queryPropertyConditionTemplateFragment = ParseTemplate();
            QueryToTemplateEqualityComparer = new IgnoreParametersSqlFragmentEqualityComparer(
                queryPropertyConditionTemplateFragment);
        }

        #endregion Constructors

        #region ISuppressedRule members

        public bool IsSatisfiedBy(ViolationSuppressionContext context)
        {
            TSqlFragment propertyConditionTemplateFragment =
                ExtractPropertyConditionAttributeAsSqlFragment(context);

            // A condition that fails to parse yields null and never matches.
            return propertyConditionTemplateFragment != null && QueryToTemplateEqualityComparer.IsQuerySuitableForPattern(propertyConditionTemplateFragment);
        }

        #endregion ISuppressedRule members

        #region Protected members

        protected abstract string PropertyConditionSqlKey { get; }

        protected abstract string SqlCommandPrefix { get; }

        public abstract string Category { get; }

        #endregion Protected members

        #region Private methods

        private TSqlFragment ParseTemplate()
        {
            IList<ParseError> errors;
            TSqlFragment result = Parse(_propertyConditionTemplateSql, out errors);

            if (errors.Any())
            {
                throw new SuppressionTemplateParseException(_propertyConditionTemplateSql);
            }

            return result;
        }

        private TSqlFragment Parse(string propertyConditionClause, out IList<ParseError> parseError)
        {
            string suppressedSql = string.Format(CultureInfo.InvariantCulture, SqlCommandPrefix, propertyConditionClause);
            TSqlFragment result;
            // A new parser is created for each call; the true argument turns quoted identifiers
            // on.
            TSql100Parser parser = new TSql100Parser(true);

            using (StringReader sr = new StringReader(suppressedSql))
            {
                result = parser.Parse(sr, out parseError);
            }

            return result;
        }

        private TSqlFragment ExtractPropertyConditionAttributeAsSqlFragment(ViolationSuppressionContext context)
        {
            if (context.Bag.ContainsKey(PropertyConditionSqlKey))
            {
                return context.Bag.GetAs<TSqlFragment>(PropertyConditionSqlKey);
            }

            // The condition text is the whole inner text of the violation's XML node.
            TSqlFragment result = Parse(context.Violation.Location.Node.InnerText, out IList<ParseError> parseError);

            if (parseError.Any())
            {
                result = null;
            }

            // Null is stored as well, so a failed parse is not retried for the same violation.
            context.Bag.Add(PropertyConditionSqlKey, result);

            return result;
        }

        #endregion Private methods

        #region Private members

        private readonly string _propertyConditionTemplateSql;

        #endregion Private members
    }
}
