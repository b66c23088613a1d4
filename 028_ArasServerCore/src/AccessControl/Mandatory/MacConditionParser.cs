/*
 * Parses a condition's AML text into a QueryBuilder expression tree and collects validation
 * messages along the way. Parse wraps the text in an AML element, loads it into a new IOM item and
 * runs QueryDefinitionParser on it; the parser uses a MAC-specific properties provider. The query
 * definition's outgoing references are then checked against fixed aliases and item type ids. The
 * condition tree is walked to flag IN, Count and variable usage. Argument, missing-key and
 * not-supported failures become messages in the out list instead of exceptions.
 */
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal sealed class MacConditionParser : IMacConditionParser
    {
        private readonly Innovator _innovator;
        private readonly IErrorLookup _errorLookup;

        /// <summary>
        /// Exposed so MacConditionCompiler can pass this same configured parser to its SQL
        /// generator.
        /// </summary>
        public QueryDefinitionParser Parser { get; }

        public MacConditionParser(
            Innovator innovator, 
            ICacheProperties cacheProperties,
            IErrorLookup errorLookup,
            IXProperties xProperties,
            ICachePermissions cachePermissions)
        {
            _innovator = innovator;
            Parser = new QueryDefinitionParser(new MacPolicyPropertiesProvider(cacheProperties, xProperties, cachePermissions))
            {
                EnableQueryItemsXPathOnQueryItemProcessing = true,
            };
            _errorLookup = errorLookup;
        }

        public Expression Parse(MacCondition condition, out IList<string> errors)
        {
            // Assigned first so that callers always receive a non-null list, even on the early
            // null return.
            errors = new List<string>();
            if (string.IsNullOrEmpty(condition?.Condition))
            {
                return null;
            }

            Item conditionAsItem = _innovator.newItem();
            // The condition text is inserted unescaped between AML tags, so it must be well-formed
            // XML content on its own.
            conditionAsItem.loadAML(FormattableString.Invariant($"<AML>{condition.Condition}</AML>"));

            try
            {
                QueryDefinition queryDefinition = Parser.Parse(conditionAsItem);
                // This replaces the errors list with a new one holding only reference errors. The
                // list is still empty at this point, so nothing collected earlier is lost.
                ValidateSupportedQueryItems(queryDefinition, out errors);

                Expression queryDefinitionCondition = queryDefinition.QueryItem.Condition;
                // A definition without a condition returns null, but any reference errors stay in
                // the list for the caller.
                if (queryDefinitionCondition == null)
                {
                    return null;
                }

                // The visitor appends to the same list instance, so its messages come after the
                // reference errors.
                var visitor = new ValidateSupportedExpressionAndValuesVisitor(errors, _errorLookup);
                queryDefinitionCondition.Accept(visitor);

                return queryDefinitionCondition;
            }
            catch (Exception e) when (e is ArgumentException || e is KeyNotFoundException || e is NotSupportedException )
            {
                // Only the three filtered exception types become messages; any other exception
                // propagates to the caller. Because the exception can come from Parser.Parse
                // before the list is replaced, the message goes to whichever list errors points at
                // when the throw happened.
                errors.Add(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Each outgoing reference of the root query item is checked four times: parent alias
        /// CurrentItem, a fixed parent item type id, child alias CurrentUser and a fixed child item
        /// type id. Each mismatch adds its own message, so one bad reference can produce up to
        /// four. The ordinal comparison makes the aliases case-sensitive.
        /// </summary>
        private void ValidateSupportedQueryItems(QueryDefinition queryDefinition, out IList<string> errors)
        {
            errors = new List<string>();
            foreach (QueryReference reference in queryDefinition.QueryItem.OutgoingReferences)
            {
                if (!string.Equals(reference.ParentQueryItem.Alias, "CurrentItem", StringComparison.Ordinal))
                {
                    string messageTemplate = _errorLookup.Lookup("mp_UnsupportedItemTypeOrAliasInQueryDefinition");
                    string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, "alias", reference.ParentQueryItem.Alias);
                    errors.Add(message);
                }

                if (!string.Equals(reference.ParentQueryItem.ItemTypeId, "D4E6378D54A3427F89BECDC52A0034D5", StringComparison.Ordinal))
                {
                    string messageTemplate = _errorLookup.Lookup("mp_UnsupportedItemTypeOrAliasInQueryDefinition");
                    string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, "itemTypeId", reference.ParentQueryItem.ItemTypeId);
                    errors.Add(message);
                }

                if (!string.Equals(reference.ChildQueryItem.Alias, "CurrentUser", StringComparison.Ordinal))
                {
                    string messageTemplate = _errorLookup.Lookup("mp_UnsupportedItemTypeOrAliasInQueryDefinition");
                    string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, "alias", reference.ChildQueryItem.Alias);
                    errors.Add(message);
                }

                if (!string.Equals(reference.ChildQueryItem.ItemTypeId, "45E899CD2859442982EB22BB2DF683E5", StringComparison.Ordinal))
                {
                    string messageTemplate = _errorLookup.Lookup("mp_UnsupportedItemTypeOrAliasInQueryDefinition");
                    string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, "itemTypeId", reference.ChildQueryItem.ItemTypeId);
                    errors.Add(message);
                }
            }
        }

        /// <summary>
        /// Reports unsupported constructs instead of throwing on them. Every InExpression, Count
        /// and Variable node visited adds one message, and all other node types fall to
        /// ExpressionVisitorEmpty.
        /// </summary>
        private sealed class ValidateSupportedExpressionAndValuesVisitor : ExpressionVisitorEmpty
        {
            private readonly IList<string> _errors;
            private readonly IErrorLookup _errorLookup;

            public ValidateSupportedExpressionAndValuesVisitor(IList<string> errors, IErrorLookup errorLookup)
            {
                _errors = errors;
                _errorLookup = errorLookup;
            }

            public override void Visit(InExpression expression)
            {
                string messageTemplate = _errorLookup.Lookup("mp_UnsupportedWord");
                string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, nameof(InExpression));
                _errors.Add(message);
            }

            public override void Visit(Count value)
            {
                string messageTemplate = _errorLookup.Lookup("mp_UnsupportedWord");
                string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, nameof(Count));
                _errors.Add(message);
            }

            public override void Visit(Variable value)
            {
                if (value == null)
                {
                    // A null variable throws here instead of being turned into a message, and the
                    // Parse catch filter does let ArgumentNullException through as an
                    // ArgumentException.
                    throw new ArgumentNullException(nameof(value));
                }

                string messageTemplate = _errorLookup.Lookup("mp_UnsupportedVariable");
                string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, nameof(Variable), value.Name);
                _errors.Add(message);
            }
        }
    }
}
