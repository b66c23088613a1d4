/*
 * Checks a MAC condition and returns every problem found instead of stopping at the first.
 * Validate runs MacConditionParser and keeps its messages as they are. When a tree comes back, a
 * visitor walks it and adds its own messages. That visitor checks that constants have the format
 * required by the data type of the property or environment attribute they are compared with. It
 * also checks that both sides of a comparison have matching types, that referenced properties use
 * a supported non-federated data type, and that plain constants do not embed $-prefixed
 * parameters. Property metadata and environment attributes come from the two injected queries, and
 * date constants are parsed in the session's time zone.
 */
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.Abstractions.Internal;
using Aras.QueryBuilder;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal sealed class MacConditionValidator
    {
        private readonly MacConditionParser _parser;
        private readonly IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> _environmentAttributeByNameQuery;
        private readonly IQuery<QueryBuilder.Property, PropertyInfo> _propertyInfoByPropertyQuery;
        private readonly IErrorLookup _errorLookup;
        private readonly ISessionI18nProvider _sessionI18NProvider;

        public MacConditionValidator(
            MacConditionParser parser,
            IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> environmentAttributeByNameQuery,
            IQuery<QueryBuilder.Property, PropertyInfo> propertyInfoByPropertyQuery,
            IErrorLookup errorLookup,
            ISessionI18nProvider sessionI18NProvider)
        {
            _parser = parser;
            _environmentAttributeByNameQuery = environmentAttributeByNameQuery;
            _propertyInfoByPropertyQuery = propertyInfoByPropertyQuery;
            _errorLookup = errorLookup;
            _sessionI18NProvider = sessionI18NProvider;
        }

        public IReadOnlyCollection<string> Validate(MacCondition condition)
        {
            QueryBuilder.Expression parsedCondition = _parser.Parse(condition, out IList<string> parserErrors);
            // A null tree comes from an empty condition, a definition without a condition, or a
            // caught parse exception. In that case only the parser messages are returned.
            if (parsedCondition == null)
            {
                return parserErrors.ToList();
            }

            // When a tree exists, the type checks run and are appended even if the parser already
            // reported errors, so one condition can yield both kinds.
            return parserErrors.Concat(ValidatePropertyTypes(parsedCondition)).ToList();
        }

        private IEnumerable<string> ValidatePropertyTypes(QueryBuilder.Expression expression)
        {
            // A new visitor is created for each call, so collected errors never carry over between
            // validations.
            var visitor = new ValidateConstantFormatAndPropertyTypeVisitor(_environmentAttributeByNameQuery, _propertyInfoByPropertyQuery, _errorLookup, _sessionI18NProvider);
            expression.Accept(visitor);

            return visitor.CollectedErrors;
        }

        /// <summary>
        /// Comparison visits check the relation between their two operands. Constant and Property
        /// visits check each node of that kind on its own, whenever the traversal reaches it. All
        /// findings go into one list, exposed as CollectedErrors.
        /// </summary>
        private sealed class ValidateConstantFormatAndPropertyTypeVisitor : QueryBuilder.ExpressionVisitorEmpty
        {
            private readonly List<string> _errors;
            private readonly IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> _environmentAttributeByNameQuery;
            private readonly IQuery<QueryBuilder.Property, PropertyInfo> _propertyInfoQuery;
            private readonly IErrorLookup _errorLookup;
            private readonly ISessionI18nProvider _sessionI18NProvider;

            /// <summary>
            /// Data types a referenced property may have. Any other type, and any federated
            /// property, is reported by Visit(Property); the String and Color entries here pass
            /// that check.
            /// </summary>
            private static readonly IReadOnlyCollection<InnovatorDataType> SupportedDataTypes = new List<InnovatorDataType>
            {
                InnovatorDataType.String,
                InnovatorDataType.Integer,
                InnovatorDataType.Float,
                InnovatorDataType.Decimal,
                InnovatorDataType.Boolean,
                InnovatorDataType.Date,
                InnovatorDataType.Item,
                InnovatorDataType.Color,
            };

            /// <summary>
            /// Exposes the live list rather than a snapshot, so it should be read after Accept has
            /// finished.
            /// </summary>
            public IReadOnlyCollection<string> CollectedErrors => _errors;

            public ValidateConstantFormatAndPropertyTypeVisitor(
                IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> environmentAttributeByNameQuery,
                IQuery<QueryBuilder.Property, PropertyInfo> propertyInfoQuery,
                IErrorLookup errorLookup,
                ISessionI18nProvider sessionI18NProvider)
            {
                _environmentAttributeByNameQuery = environmentAttributeByNameQuery;
                _propertyInfoQuery = propertyInfoQuery;
                _errors = new List<string>();
                _errorLookup = errorLookup;
                _sessionI18NProvider = sessionI18NProvider;
            }

            /// <summary>
            /// All six ordering and equality comparisons share the same operand check.
            /// </summary>
            public override void Visit(QueryBuilder.EqualExpression expression)
            {
                ValidateConstantFormatAndPropertyDataType(expression);
            }

            public override void Visit(QueryBuilder.NotEqualExpression expression)
            {
                ValidateConstantFormatAndPropertyDataType(expression);
            }

            public override void Visit(QueryBuilder.GreaterExpression expression)
            {
                ValidateConstantFormatAndPropertyDataType(expression);
            }

            public override void Visit(QueryBuilder.GreaterOrEqualExpression expression)
            {
                ValidateConstantFormatAndPropertyDataType(expression);
            }

            public override void Visit(QueryBuilder.LessExpression expression)
            {
                ValidateConstantFormatAndPropertyDataType(expression);
            }

            public override void Visit(QueryBuilder.LessOrEqualExpression expression)
            {
                ValidateConstantFormatAndPropertyDataType(expression);
            }

            public override void Visit(QueryBuilder.Constant constant)
            {
                // Constants recognized as environment attribute names are exempt from the
                // embedded-parameter check.
                if (!IsEnvironmentAttribute(constant))
                {
                    ValidateConstantNotMixedWithParameter(constant);
                }
            }

            /// <summary>
            /// This empty override means LIKE comparisons get no constant-format or type-matching
            /// check.
            /// </summary>
            public override void Visit(QueryBuilder.LikeExpression expression)
            {
            }

            public override void Visit(QueryBuilder.Property property)
            {
                if (property == null)
                {
                    throw new System.ArgumentNullException(nameof(property));
                }

                PropertyInfo propertyInfo = ConvertToPropertyInfo(property);

                // One message is added when the type is outside SupportedDataTypes or the property
                // is federated. When both hold, the federated message key is used.
                if (!SupportedDataTypes.Contains(propertyInfo.DataType) || propertyInfo.IsFederated)
                {
                    string itemAlias = property.QueryItemProperty.QueryItem.Alias;
                    // The label is preferred in the message, and the name is used when the label
                    // is null or empty.
                    string unsupportedDataTypeName = string.IsNullOrEmpty(propertyInfo.Label) ? propertyInfo.Name : propertyInfo.Label;
                    string unsupportedDataType = DataTypesConverter.InnDataTypesToString(propertyInfo.DataType);
                    string messageTemplate =
                        _errorLookup.Lookup(propertyInfo.IsFederated ? "mp_UnsupportedFederatedTypeProperty" : "mp_UnsupportedTypeProperty");
                    string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, messageTemplate, unsupportedDataTypeName, itemAlias, unsupportedDataType);
                    _errors.Add(message);
                }
            }

            /// <summary>
            /// A property against a constant, in either order, checks the constant against the
            /// property's type. Two constants are checked only when at least one resolves to an
            /// existing environment attribute. If both resolve, their types are compared; if only
            /// one resolves, the other constant's format is checked against that attribute's type.
            /// Two properties must have equal data types. Any other operand shape, such as a nested
            /// expression, gets no check here.
            /// </summary>
            private void ValidateConstantFormatAndPropertyDataType(QueryBuilder.BinaryExpression expression)
            {
                var leftProperty = expression.FirstOperand as QueryBuilder.Property;
                var leftConstant = expression.FirstOperand as QueryBuilder.Constant;
                var rightProperty = expression.SecondOperand as QueryBuilder.Property;
                var rightConstant = expression.SecondOperand as QueryBuilder.Constant;

                if (leftProperty != null && rightConstant != null)
                {
                    ValidateConstantPropertyDataType(rightConstant, leftProperty);
                }
                else if (leftConstant != null && rightProperty != null)
                {
                    ValidateConstantPropertyDataType(leftConstant, rightProperty);
                }
                else if (leftConstant != null && rightConstant != null)
                {
                    // The lookup uses the raw value without its first character. An unknown
                    // attribute here gives null, and unlike the property case no not-exist message
                    // is added.
                    EnvironmentAttributeInfo firstEnvAttribute = IsEnvironmentAttribute(leftConstant) ? GetAttributeByName(leftConstant.RawValue.Substring(1)) : null;
                    EnvironmentAttributeInfo secondEnvAttribute = IsEnvironmentAttribute(rightConstant) ? GetAttributeByName(rightConstant.RawValue.Substring(1)) : null;

                    if (firstEnvAttribute != null && secondEnvAttribute != null)
                    {
                        ValidateEnvironmentAttributeEnvironmentAttribute(firstEnvAttribute, secondEnvAttribute);
                    }
                    else if (firstEnvAttribute != null)
                    {
                        ValidateConstantDataType(rightConstant, firstEnvAttribute.Type);
                    }
                    else if (secondEnvAttribute != null)
                    {
                        ValidateConstantDataType(leftConstant, secondEnvAttribute.Type);
                    }
                }
                else if (leftProperty != null && rightProperty != null)
                {
                    ValidatePropertyPropertyDataType(leftProperty, rightProperty);
                }
            }

            private void ValidateConstantNotMixedWithParameter(QueryBuilder.Constant constant)
            {
                // Matches either a doubled $$ or a $ followed by word characters, and every match
                // other than $$ adds a message. Example: "a$$b$x" matches "$$" and "$x", giving
                // one message for "$x". In "$$x" the first alternative consumes "$$", so nothing
                // is reported.
                var variablesRegex = new System.Text.RegularExpressions.Regex(@"(\$\$)|(\$\w+)");
                System.Text.RegularExpressions.MatchCollection variablesCheck = variablesRegex.Matches(constant.RawValue);

                foreach (System.Text.RegularExpressions.Match match in variablesCheck)
                {
                    if (match.Value != "$$")
                    {
                        string messageTemplate = _errorLookup.Lookup("mp_ConstantMixedWithParameter");
                        string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, messageTemplate, constant.RawValue, match.Value);
                        _errors.Add(message);
                    }
                }
            }

            private EnvironmentAttributeInfo GetAttributeByName(string environmentAttributeName)
            {
                return _environmentAttributeByNameQuery.Ask(new FindEnvironmentAttributeByNameContext(environmentAttributeName));
            }

            /// <summary>
            /// Each call queries again, because this class keeps no cache of property metadata.
            /// </summary>
            private InnovatorDataType GetDataType(QueryBuilder.Property property)
            {
                PropertyInfo propertyInfo = ConvertToPropertyInfo(property);

                return propertyInfo.DataType;
            }

            private PropertyInfo ConvertToPropertyInfo(QueryBuilder.Property property)
            {
                return _propertyInfoQuery.Ask(property);
            }

            /// <summary>
            /// Only data types are compared, so two different properties of the same type pass. The
            /// message arguments are the left name, left type, right type and right name.
            /// </summary>
            private void ValidatePropertyPropertyDataType(QueryBuilder.Property leftProperty, QueryBuilder.Property rightProperty)
            {
                PropertyInfo leftPropertyInfo = ConvertToPropertyInfo(leftProperty);
                PropertyInfo rightPropertyInfo = ConvertToPropertyInfo(rightProperty);
                if (leftPropertyInfo.DataType != rightPropertyInfo.DataType)
                {
                    _errors.Add(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        _errorLookup.Lookup("mp_IncompatiblePropertyDataType"),
                        leftPropertyInfo.Name,
                        DataTypesConverter.InnDataTypesToString(leftPropertyInfo.DataType),
                        DataTypesConverter.InnDataTypesToString(rightPropertyInfo.DataType),
                        rightPropertyInfo.Name));
                }
            }

            private void ValidateConstantPropertyDataType(QueryBuilder.Constant constant, QueryBuilder.Property property)
            {
                // An environment attribute is checked against the property's type. Any other
                // constant has its text format checked against that type.
                if (IsEnvironmentAttribute(constant))
                {
                    ValidateEnvironmentAttributeProperty(constant, property);
                }
                else
                {
                    ValidateConstantDataType(constant, GetDataType(property));
                }
            }

            /// <summary>
            /// A missing attribute is reported by its stripped name. An existing attribute must
            /// have exactly the property's data type, so an Integer attribute compared with a Float
            /// property is reported even though both are numeric.
            /// </summary>
            private void ValidateEnvironmentAttributeProperty(QueryBuilder.Constant constant, QueryBuilder.Property property)
            {
                InnovatorDataType innovatorDataType = GetDataType(property);

                string attributeName = constant.RawValue.Substring(1);
                EnvironmentAttributeInfo attribute = GetAttributeByName(attributeName);

                if (attribute != null)
                {
                    if (attribute.Type != innovatorDataType)
                    {
                        _errors.Add(string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            _errorLookup.Lookup("mp_EnvironmentIncompatibleDataType"),
                            attribute.Name,
                            DataTypesConverter.InnDataTypesToString(attribute.Type),
                            DataTypesConverter.InnDataTypesToString(innovatorDataType),
                            property.QueryItemProperty.Name));
                    }
                }
                else
                {
                    _errors.Add(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        _errorLookup.Lookup("mp_EnvironmentAttributeNotExist"),
                        attributeName));
                }
            }

            private void ValidateEnvironmentAttributeEnvironmentAttribute(EnvironmentAttributeInfo leftAttribute, EnvironmentAttributeInfo rightAttribute)
            {
                // Requires identical types. The message gives both names and both types, left
                // first.
                if (leftAttribute.Type != rightAttribute.Type)
                {
                    _errors.Add(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        _errorLookup.Lookup("mp_EnvironmentIncompatibleDataType"),
                        leftAttribute.Name,
                        DataTypesConverter.InnDataTypesToString(leftAttribute.Type),
                        DataTypesConverter.InnDataTypesToString(rightAttribute.Type),
                        rightAttribute.Name));
                }
            }

            /// <summary>
            /// Checks the constant's Value, not its RawValue, against the expected type. String,
            /// Color and every other type not listed accept any text. Each expectedFormat string is
            /// only a sample value quoted in the error message.
            /// </summary>
            private void ValidateConstantDataType(QueryBuilder.Constant constant, InnovatorDataType expectedDataType)
            {
                string constantValue = constant.Value;
                bool isValidFormat;
                string expectedFormat;

                switch (expectedDataType)
                {
                    case InnovatorDataType.Integer:
                        isValidFormat = IsValidInteger(constantValue);
                        expectedFormat = "42";
                        break;
                    case InnovatorDataType.Float:
                        isValidFormat = IsValidFloat(constantValue);
                        expectedFormat = "36.6";
                        break;
                    case InnovatorDataType.Decimal:
                        isValidFormat = IsValidDecimal(constantValue);
                        expectedFormat = "109";
                        break;
                    case InnovatorDataType.Boolean:
                        isValidFormat = IsValidBoolean(constantValue);
                        // Only the exact texts "0" and "1" pass, so "true" or "yes" is rejected
                        // for a boolean property.
                        expectedFormat = @"""0"" or ""1""";
                        break;
                    case InnovatorDataType.Date:
                        // The date is parsed against the time zone of the current session.
                        isValidFormat = IsValidDate(constantValue, _sessionI18NProvider.GetSessionI18nContext());
                        expectedFormat = @"2017-07-30 (""yyyy-MM-dd"" or ""yyyy-MM-ddTHH:mm:ss"")";
                        break;
                    case InnovatorDataType.Item:
                        isValidFormat = IsValidItem(constantValue);
                        expectedFormat = "BCD23231C4EA4B029CF4A83EE0CBF3D7";
                        break;
                    default:
                        isValidFormat = true;
                        expectedFormat = string.Empty;
                        break;
                }

                if (!isValidFormat)
                {
                    string expectedDataTypeAsText = DataTypesConverter.InnDataTypesToString(expectedDataType);
                    string messageTemplate = _errorLookup.Lookup("mp_IncompatibleFormat");
                    string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                        messageTemplate, 
                        constantValue,
                        expectedDataTypeAsText, 
                        expectedFormat);
                    _errors.Add(message);
                }
            }

            private static bool IsEnvironmentAttribute(QueryBuilder.Constant constant)
            {
                // Recognition depends only on the raw text passing
                // EnvironmentAttributeInfo.IsValidName.
                return EnvironmentAttributeInfo.IsValidName(constant.RawValue);
            }

            private static bool IsValidInteger(string value)
            {
                // NumberStyles.Number allows surrounding whitespace, a sign, thousands separators
                // and a decimal point. For an integer the fractional digits must be zero, so
                // "1,000" and "42.0" pass while "1.5" fails, and values outside the int range
                // fail.
                return int.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out int parsedValue);
            }

            private static bool IsValidFloat(string value)
            {
                // No exponent is allowed under NumberStyles.Number. Any result that parses to
                // infinity is rejected, so values too large for float fail.
                return float.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out float parsedValue)
                    && !float.IsInfinity(parsedValue);
            }

            private static bool IsValidDecimal(string value)
            {
                // Uses the same number style as the integer check, but keeps fractions, so "36.6"
                // passes and "3e2" fails.
                return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal parsedValue);
            }

            private static bool IsValidBoolean(string value)
            {
                return string.Equals("0", value, System.StringComparison.OrdinalIgnoreCase) || string.Equals("1", value, System.StringComparison.OrdinalIgnoreCase);
            }

            private static bool IsValidDate(string value, Core.ISessionI18nContext sessionI18NContext)
            {
                string timeZone = sessionI18NContext.GetTimeZone();

                try
                {
                    // Only FormatException counts as an invalid date; any other exception from the
                    // converter propagates.
                    I18NUtils.DateTimeConverter.ParseFromLocal(timeZone, value);
                    return true;
                }
                catch (System.FormatException)
                {
                    return false;
                }
            }

            private static bool IsValidItem(string value)
            {
                return Core.GuidModuleInternal.IsIdValid(value, false);
            }
        }
    }
}
