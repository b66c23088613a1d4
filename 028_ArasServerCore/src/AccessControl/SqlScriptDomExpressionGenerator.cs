/*
 * Translates a QueryBuilder condition tree into a SQL Server ScriptDom BooleanExpression, as a
 * visitor that keeps a stack of finished fragments. Comparison, LIKE and IS NULL visits build a
 * predicate straight from their operands and push it. NOT, AND and OR pop the fragments their
 * operands left and push one combined fragment, so those operands must already be on the stack
 * when the parent is visited. Property operands are resolved through the property cache for their
 * data type and column name, and that type decides how constants are written as literals. Node
 * kinds outside this subset throw InvalidOperationException, and ToSql reads the finished top
 * fragment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MultiPartIdentifier = Microsoft.SqlServer.TransactSql.ScriptDom.MultiPartIdentifier;
using ArasPropertyInfo = Aras.Server.Core.PropertyInfo;
using BinaryExpression = Aras.QueryBuilder.BinaryExpression;

namespace Aras.Server.Core.AccessControl
{
    /// <summary>
    /// An instance holds the state of one translation; its stack is never cleared, so ToSql returns
    /// whatever fragment was pushed last.
    /// </summary>
    internal class SqlScriptDomExpressionGenerator : ExpressionVisitor
    {
        /// <summary>
        /// The only property data types allowed in a condition; Visit(Property) rejects any other
        /// type, and also federated properties of these types.
        /// </summary>
        private static readonly IReadOnlyCollection<InnovatorDataType> SupportedDataTypes =
            new List<InnovatorDataType>
            {
                InnovatorDataType.String,
                InnovatorDataType.Integer,
                InnovatorDataType.Decimal,
                InnovatorDataType.Float,
                InnovatorDataType.Boolean
            };

        /// <summary>
        /// Maps each comparison node's exact runtime type to its ScriptDom operator;
        /// NotEqualExpression becomes the "&lt;&gt;" form. Because the lookup uses the exact type,
        /// subclasses of these nodes are not matched.
        /// </summary>
        private static readonly IDictionary<Type, BooleanComparisonType> BinaryExpressionTypeMap =
            new Dictionary<Type, BooleanComparisonType>
            {
                {typeof(EqualExpression), BooleanComparisonType.Equals},
                {typeof(NotEqualExpression), BooleanComparisonType.NotEqualToBrackets},
                {typeof(GreaterExpression), BooleanComparisonType.GreaterThan},
                {typeof(GreaterOrEqualExpression), BooleanComparisonType.GreaterThanOrEqualTo},
                {typeof(LessExpression), BooleanComparisonType.LessThan},
                {typeof(LessOrEqualExpression), BooleanComparisonType.LessThanOrEqualTo}
            };

        private const string IsNotSupportedTemplate = "{0} is not supported.";
        /// <summary>
        /// Fragments built so far; the top is the most recently completed predicate.
        /// </summary>
        private readonly Stack<TSqlFragment> _fragments;
        private readonly ICacheProperties _propertiesCache;
        private readonly IErrorLookup _errorLookup;

        public SqlScriptDomExpressionGenerator(ICacheProperties propertiesCache, IErrorLookup errorLookup)
        {
            _fragments = new Stack<TSqlFragment>();
            _propertiesCache = propertiesCache;
            _errorLookup = errorLookup;
        }

        /// <summary>
        /// Casts the top fragment without removing it; on an empty stack Peek throws
        /// InvalidOperationException.
        /// </summary>
        public BooleanExpression ToSql()
        {
            return (BooleanExpression) _fragments.Peek();
        }

        public override void Visit(InExpression expression)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "InExpression"));
        }

        /// <summary>
        /// Constants push nothing here, because comparisons convert their operands themselves. A
        /// constant whose raw value is a valid environment attribute name counts as a parameter and
        /// is rejected.
        /// </summary>
        public override void Visit(Constant constant)
        {
            if (IsParameter(constant))
            {
                throw new InvalidOperationException("Parameters are not supported");
            }
        }

        public override void Visit(Count value)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "Count"));
        }

        /// <summary>
        /// Pops the single operand fragment and wraps it as NOT ( ... ); the parentheses keep the
        /// operand's own precedence intact.
        /// </summary>
        public override void Visit(NotExpression expression)
        {
            var originalExpression = (BooleanExpression) _fragments.Pop();
            var notExpression = new BooleanNotExpression
            {
                Expression = new BooleanParenthesisExpression {Expression = originalExpression}
            };

            _fragments.Push(notExpression);
        }

        public override void Visit(AndExpression expression)
        {
            HandleGroupExpression(expression, BooleanBinaryExpressionType.And);
        }

        public override void Visit(OrExpression expression)
        {
            HandleGroupExpression(expression, BooleanBinaryExpressionType.Or);
        }

        public override void Visit(EqualExpression expression)
        {
            HandleComparing(expression);
        }

        public override void Visit(NotEqualExpression expression)
        {
            HandleComparing(expression);
        }

        public override void Visit(GreaterExpression expression)
        {
            HandleComparing(expression);
        }

        public override void Visit(GreaterOrEqualExpression expression)
        {
            HandleComparing(expression);
        }

        public override void Visit(LessExpression expression)
        {
            HandleComparing(expression);
        }

        public override void Visit(LessOrEqualExpression expression)
        {
            HandleComparing(expression);
        }

        public override void Visit(LikeExpression expression)
        {
            // The backslash escape character matches the escaping done by
            // ConvertInnovatorLikePatternToSqlLikePattern. Both operands are converted as String,
            // so a constant becomes an N'...' literal.
            var likePredicate = new LikePredicate
            {
                EscapeExpression = CreateUnicodeStringLiteral(@"\"),
                FirstExpression = ConvertValueToScalarExpression(expression.FirstOperand, InnovatorDataType.String),
                SecondExpression = ConvertInnovatorLikePatternToSqlLikePattern(ConvertValueToScalarExpression(expression.SecondOperand, InnovatorDataType.String))
            };

            _fragments.Push(likePredicate);
        }

        /// <summary>
        /// Wraps an expression as REPLACE(target, N'pattern', N'replacement'), so the rewrite
        /// happens in SQL at query time and also works when the pattern operand is a column.
        /// </summary>
        private static FunctionCall AddReplace(ScalarExpression targetExpression, string pattern, string replacement)
        {
            var functionCall = new FunctionCall
            {
                FunctionName = new Identifier {Value = "REPLACE", QuoteType = QuoteType.NotQuoted},
                Parameters =
                {
                    targetExpression,
                    CreateUnicodeStringLiteral(pattern),
                    CreateUnicodeStringLiteral(replacement)
                }
            };

            return functionCall;
        }

        /// <summary>
        /// The nested calls run innermost first: backslashes are doubled, then "*" becomes "%",
        /// then "_" becomes "\_". Doubling has to come first, or the backslash added before "_"
        /// would be doubled as well. Example: a*b_c becomes a%b\_c, which matches any text between
        /// a and b followed by a literal underscore.
        /// </summary>
        private static FunctionCall ConvertInnovatorLikePatternToSqlLikePattern(ScalarExpression expressionForReplacing)
        {
            return AddReplace(AddReplace(AddReplace(expressionForReplacing, @"\", @"\\"), "*", "%"), "_", @"\_");
        }

        public override void Visit(TrueExpression expression)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "TrueExpression"));
        }

        public override void Visit(FalseExpression expression)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "FalseExpression"));
        }

        /// <summary>
        /// The type argument only matters for a constant operand, which becomes an N'...' literal.
        /// The pushed predicate is "expr IS NULL", since IsNot is left false.
        /// </summary>
        public override void Visit(NullExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            var scalarExpression = ConvertValueToScalarExpression(expression.Value, InnovatorDataType.String);
            var isNullFragment = new BooleanIsNullExpression{Expression = scalarExpression};
            _fragments.Push(isNullFragment);
        }

        public override void Visit(ExistsExpression expression)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "ExistsExpression"));
        }

        public override void Visit(MethodCallExpression expression)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "MethodCallExpression"));
        }

        /// <summary>
        /// Only validates; the column reference itself is built later by the comparison that owns
        /// the property. The error text comes from the error lookup and uses the label when it is
        /// set, otherwise the name, together with the data type's display string.
        /// </summary>
        public override void Visit(Property property)
        {
            var propertyInfo = ConvertToPropertyInfo(property);
            if (!SupportedDataTypes.Contains(propertyInfo.DataType) || propertyInfo.IsFederated)
            {
                var cultureDataType = DataTypesConverter.InnDataTypesToString(propertyInfo.DataType);
                var errorKey = propertyInfo.IsFederated
                    ? "ac_PropertyHasUnsupportedFederatedType"
                    : "ac_PropertyHasUnsupportedType";
                var message = _errorLookup.Lookup(errorKey, propertyInfo.Label ?? propertyInfo.Name, cultureDataType);
                throw new InvalidOperationException(message);
            }
        }

        public override void Visit(Variable value)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "Variable"));
        }

        public override void Visit(Aras.QueryBuilder.DataModel.Any value)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "Any"));
        }

        public override void Visit(Aras.QueryBuilder.DataModel.All value)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, IsNotSupportedTemplate, "All"));
        }

        private static bool IsParameter(Constant constant)
        {
            return EnvironmentAttributeInfo.IsValidName(constant.RawValue);
        }

        /// <summary>
        /// Resolves cached metadata by the query item's ItemTypeId and the property name; the same
        /// lookup serves validation, type inference and column naming.
        /// </summary>
        private ArasPropertyInfo ConvertToPropertyInfo(Property property)
        {
            var itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
            var propertyName = property.QueryItemProperty.Name;
            var propertyInfo = _propertiesCache.GetPropertyInfo(itemTypeId, propertyName);
            return propertyInfo;
        }

        /// <summary>
        /// Both operands are converted with one shared target type, so a constant compared with a
        /// property is written as that property's kind of literal. Example: with an Integer
        /// property [t].[qty] &gt; 5 yields IntegerLiteral 5. With a Decimal property it yields the
        /// plain string literal '5', and the column is wrapped in ISNULL.
        /// </summary>
        private void HandleComparing(BinaryExpression expression)
        {
            var targetOperandType = GetTargetOperandType(expression);
            var firstOperand = ConvertValueToScalarExpression(expression.FirstOperand, targetOperandType);
            var secondOperand = ConvertValueToScalarExpression(expression.SecondOperand, targetOperandType);
            var currentOperatorType = GetComparisonType(expression);

            var current = new BooleanComparisonExpression
            {
                ComparisonType = currentOperatorType,
                FirstExpression = firstOperand,
                SecondExpression = secondOperand
            };

            _fragments.Push(current);
        }

        /// <summary>
        /// Constant-against-constant and property-against-property pairs fall back to String, which
        /// has no effect on property operands. Otherwise the Property side, first or second,
        /// decides the type. A pair with no Property at all, such as a constant against another
        /// kind of value, throws.
        /// </summary>
        private InnovatorDataType GetTargetOperandType(BinaryExpression expression)
        {
            if (expression.FirstOperand is Constant && expression.SecondOperand is Constant)
            {
                return InnovatorDataType.String;
            }

            if (expression.FirstOperand is Property && expression.SecondOperand is Property)
            {
                return InnovatorDataType.String;
            }

            var notConstant = expression.FirstOperand as Property ??
                              expression.SecondOperand as Property ?? throw new InvalidOperationException("Only Constant and Property must be used at conditions.");
            var itemType = notConstant.QueryItemProperty.QueryItem;
            var queryProperty = ConvertToPropertyInfo(notConstant);
            return queryProperty.DataType;
        }

        /// <summary>
        /// Only Constant and Property operands are accepted; any other value kind throws an
        /// InvalidOperationException with no message.
        /// </summary>
        private ScalarExpression ConvertValueToScalarExpression(Aras.QueryBuilder.Value value, InnovatorDataType constantType)
        {
            switch (value)
            {
                case Constant constant:
                    return ConvertConstantToScalarExpression(constant, constantType);
                case Property property:
                    return ConvertPropertyToScalarExpression(property);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Raw text goes into the literal unchanged, and only integers are checked. String and
        /// Boolean become N'...' literals, Decimal and Float become plain '...' literals, and any
        /// other type throws ArgumentOutOfRangeException.
        /// </summary>
        private static ScalarExpression ConvertConstantToScalarExpression(Constant constant, InnovatorDataType dataType = InnovatorDataType.String)
        {
            // Accepts an optional leading sign followed by digits within Int32 range. For example
            // "-42" passes, while " 42", "1,000" and "3000000000" fail.
            bool IsValidInteger(string value)
            {
                const NumberStyles numberStyles = NumberStyles.AllowLeadingSign;
                return int.TryParse(value, numberStyles, CultureInfo.InvariantCulture, out int _);
            }

            switch (dataType)
            {
                case InnovatorDataType.String:
                case InnovatorDataType.Boolean:
                    return CreateUnicodeStringLiteral(constant.RawValue);
                case InnovatorDataType.Integer:
                {
                    if (IsValidInteger(constant.RawValue))
                    {
                        var integerLiteral = new IntegerLiteral { Value = constant.RawValue };
                        return integerLiteral;
                    }

                    throw new InvalidOperationException();
                }

                case InnovatorDataType.Decimal:
                case InnovatorDataType.Float:
                    return CreateStringLiteral(constant.RawValue);
                default:
                    throw new ArgumentOutOfRangeException(nameof(dataType));
            }
        }

        /// <summary>
        /// Decimal columns are wrapped as ISNULL([alias].[name], '0'), so a null decimal is
        /// compared as zero. Columns of other types stay bare column references.
        /// </summary>
        private ScalarExpression ConvertPropertyToScalarExpression(Property property)
        {
            var queryItem = property.QueryItemProperty.QueryItem;
            var queryProperty = ConvertToPropertyInfo(property);
            var columnReference = CreatePropertyReference(queryItem, queryProperty);
            if (queryProperty.DataType == InnovatorDataType.Decimal)
            {
                var sqlNullExpressionNode = new FunctionCall
                {
                    FunctionName = new Identifier {Value = "ISNULL", QuoteType = QuoteType.NotQuoted},
                    Parameters =
                    {
                        columnReference,
                        CreateStringLiteral("0")
                    }
                };

                return sqlNullExpressionNode;
            }

            return columnReference;
        }

        /// <summary>
        /// FirstExpression is popped before SecondExpression, so the most recently pushed operand
        /// ends up leftmost. With A, B and C pushed in that order, the result is (C AND B) AND A,
        /// left-nested and wrapped in one pair of parentheses. Two fragments are popped whatever
        /// the count, plus one more for each operand beyond two.
        /// </summary>
        private void HandleGroupExpression(GroupExpression groupExpression, BooleanBinaryExpressionType @operator)
        {
            var groupPredicateExpression = new BooleanBinaryExpression
            {
                BinaryExpressionType = @operator,
                FirstExpression = (BooleanExpression) _fragments.Pop(),
                SecondExpression = (BooleanExpression) _fragments.Pop()
            };

            var operandsCount = groupExpression.Expressions.Count;
            for (var i = 2; i < operandsCount; i++)
            {
                groupPredicateExpression = new BooleanBinaryExpression
                {
                    BinaryExpressionType = @operator,
                    FirstExpression = groupPredicateExpression,
                    SecondExpression = (BooleanExpression) _fragments.Pop()
                };
            }

            var parenthesisExpression = new BooleanParenthesisExpression {Expression = groupPredicateExpression};
            _fragments.Push(parenthesisExpression);
        }

        /// <summary>
        /// A node type missing from the map throws, with the node's type name in the message.
        /// </summary>
        private static BooleanComparisonType GetComparisonType(BinaryExpression expression)
        {
            if (!BinaryExpressionTypeMap.TryGetValue(expression.GetType(), out var result))
            {
                var methodName = expression.GetType().Name;
                throw new InvalidOperationException(FormattableString.Invariant($"{methodName} isn't convertable to criteria condition."));
            }

            return result;
        }

        /// <summary>
        /// IsNational makes the generated script write an N'...' Unicode literal.
        /// </summary>
        private static StringLiteral CreateUnicodeStringLiteral(string sourceString)
        {
            var stringLiteral = new StringLiteral { IsNational = true, Value = sourceString};
            return stringLiteral;
        }

        private static StringLiteral CreateStringLiteral(string sourceString)
        {
            var stringLiteral = new StringLiteral {Value = sourceString};
            return stringLiteral;
        }

        /// <summary>
        /// Builds [alias].[name] with square-bracket quoting on both parts; the alias comes from
        /// the query item and the name from the cached property metadata.
        /// </summary>
        private static ColumnReferenceExpression CreatePropertyReference(QueryItem queryItem, ArasPropertyInfo property)
        {
            var columnReference = new ColumnReferenceExpression
            {
                MultiPartIdentifier = new MultiPartIdentifier
                {
                    Identifiers = {new Identifier {Value = queryItem.Alias, QuoteType = QuoteType.SquareBracket}, new Identifier {Value = property.Name, QuoteType = QuoteType.SquareBracket}}
                }
            };

            return columnReference;
        }
    }
}
