/*
 * Translates a parsed MAC condition tree into a compiled delegate that evaluates it against a
 * current item and a current user, returning true, false or null when an operand is unknown. The
 * visitor is stack based: each leaf Visit pushes a LINQ expression, and each operator Visit pops
 * its operands and pushes the combined expression. Operators pop the right operand first, so the
 * tree must be walked with children before their parent. Property reads index the ItemProperties
 * or ItemXProperties dictionary of the CurrentItem or CurrentUser parameter, and constants are
 * recast to the property's type from metadata. Any and All aggregates call the static
 * AnyImplementation and AllImplementation helpers, and GetLambda compiles the top of the stack
 * once the walk is done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Aras.QueryBuilder;
using Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions;
using DbDataModel = Aras.QueryBuilder.DataModel;
using CorePropertyInfo = Aras.Server.Core.PropertyInfo;
using Expression = System.Linq.Expressions.Expression;
using ExpressionVisitor = Aras.QueryBuilder.ExpressionVisitor;
using BinaryExpression = Aras.QueryBuilder.BinaryExpression;
using MethodCallExpression = Aras.QueryBuilder.MethodCallExpression;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class MacCsharpExpressionVisitor : ExpressionVisitor
	{
		private readonly ParameterExpression _currentItemExpression;
		private readonly ParameterExpression _currentUserExpression;
		private readonly IXProperties _xProperties;
		private readonly ICachePermissions _cachePermissions;
		private readonly ItemTypeInfo _itemTypeInfo;
		private readonly ICacheItemType _cacheItemType;
		private readonly IExpressionTypeConverter _expressionTypeConverter;
		/// <summary>
		/// Working stack shared by every Visit method; after a full walk its top holds the whole
		/// condition, which GetLambda compiles.
		/// </summary>
		private readonly Stack<Expression> _expressions = new Stack<Expression>();
		private readonly ICSharpMethodCallExpressionGenerator _cSharpMethodGenerator;
		private readonly IXPropertyExpressionHandler _xPropertyExpressionHandler;

		/// <summary>
		/// Maps each comparison node type to the LINQ factory that builds it; Like, Null and
		/// aggregate nodes are handled by their own code instead.
		/// </summary>
		private static readonly Dictionary<Type, Func<Expression, Expression, Expression>> BinaryExpressionToFunctionMap =
			new Dictionary<Type, Func<Expression, Expression, Expression>>
			{
				{ typeof(EqualExpression), Expression.Equal },
				{ typeof(NotEqualExpression), Expression.NotEqual },
				{ typeof(GreaterExpression), Expression.GreaterThan },
				{ typeof(GreaterOrEqualExpression), Expression.GreaterThanOrEqual },
				{ typeof(LessExpression), Expression.LessThan },
				{ typeof(LessOrEqualExpression), Expression.LessThanOrEqual },
			};

		/// <summary>
		/// Ordering comparisons only: for these a bool operand is rewritten to "1"/"0" and compared
		/// as a string, while Equal and NotEqual compare bools directly.
		/// </summary>
		private static readonly List<Type> ComparisonExpressions = new List<Type>
		{
			typeof(GreaterExpression),
			typeof(GreaterOrEqualExpression),
			typeof(LessExpression),
			typeof(LessOrEqualExpression),
		};

		public Func<ItemWithProperties, ItemWithProperties, bool?> GetLambda()
		{
			// if the stack of expressions is empty then it means that there was no constraints of target item type, then permission mathes always
			if (!_expressions.Any())
			{
				return (arg1, arg2) => true;
			}
			// CurrentItem is the delegate's first argument and CurrentUser the second. Peek leaves
			// the stack intact, so each call compiles the same tree again.
			return Expression.Lambda<Func<ItemWithProperties, ItemWithProperties, bool?>>(_expressions.Peek(),
				_currentItemExpression, _currentUserExpression).Compile();
		}

		public MacCsharpExpressionVisitor(
			IXProperties xProperties,
			ICachePermissions cachePermissions,
			ICacheItemType cacheItemType,
			ItemTypeInfo itemTypeInfo,
			IXPropertyExpressionHandler xPropertyExpressionHandler,
			IExpressionTypeConverter expressionTypeConverter,
			ICSharpMethodCallExpressionGenerator cSharpMethodGenerator)
		{
			_xProperties = xProperties;
			_cachePermissions = cachePermissions;
			_cacheItemType = cacheItemType;
			// The parameter name matters: Visit(Property) compares a query item's alias with this
			// name to decide between the item and, otherwise, the user.
			_currentItemExpression = Expression.Parameter(typeof(ItemWithProperties), "CurrentItem");
			_currentUserExpression = Expression.Parameter(typeof(ItemWithProperties), "CurrentUser");
			_itemTypeInfo = itemTypeInfo;
			_xPropertyExpressionHandler = xPropertyExpressionHandler;
			_expressionTypeConverter = expressionTypeConverter;
			_cSharpMethodGenerator = cSharpMethodGenerator;
		}

		public override void Visit(AndExpression expression)
		{
			// Folds the group's children from left to right with AndAlso (OrElse below) through
			// HandleGroupExpression.
			HandleGroupExpression(expression, Expression.AndAlso);
		}

		public override void Visit(OrExpression expression)
		{
			HandleGroupExpression(expression, Expression.OrElse);
		}

		public override void Visit(NotExpression expression)
		{
			// Expression.Not on a bool? operand is lifted, so an unknown (null) result stays null.
			var lambda = _expressions.Pop();
			_expressions.Push(Expression.Not(lambda));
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

		public override void Visit(LessExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(GreaterOrEqualExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(LessOrEqualExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(LikeExpression expression)
		{
			// Operands were pushed left then right, so the right one comes off first.
			Expression rightOpExpression = _expressions.Pop();
			Expression leftOpExpression = _expressions.Pop();
			Expression likeExpression = GetLikeExpression(expression, leftOpExpression, rightOpExpression);
			// The bool result becomes bool? so it can be wrapped: the right operand's null check
			// is applied first, then the left's, which ends up outermost.
			likeExpression = Expression.Convert(likeExpression, typeof(bool?));
			Expression result = CSharpExpressionExtensions.GetNullIfOperandIsNullExpression(rightOpExpression, likeExpression);
			likeExpression = CSharpExpressionExtensions.GetNullIfOperandIsNullExpression(leftOpExpression, result);
			// Only operands that came from properties go through the X-property handler, each with
			// the expression that reads it.
			if (expression.FirstOperand is Property)
			{
				likeExpression = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(likeExpression, leftOpExpression);
			}

			if (expression.SecondOperand is Property)
			{
				likeExpression = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(likeExpression, rightOpExpression);
			}

			_expressions.Push(likeExpression);
		}

		private static Expression GetLikeExpression(LikeExpression likeExpression,
			Expression firstOperand,
			Expression secondOperand)
		{
			// Only property operands are converted; a constant operand keeps its own type.
			if (likeExpression.FirstOperand is Property && firstOperand.Type != typeof(string))
			{
				firstOperand = ConvertObjectValueToStringExpression(firstOperand);
			}

			if (likeExpression.SecondOperand is Property && secondOperand.Type != typeof(string))
			{
				secondOperand = ConvertObjectValueToStringExpression(secondOperand);
			}

			// Reflection is needed because LikeImplementation is private static; nameof keeps the
			// lookup in step with the method name.
			var method =
				typeof(MacCsharpExpressionVisitor).GetMethod(
					nameof(LikeImplementation),
					BindingFlags.NonPublic | BindingFlags.Static);
			return Expression.Call(method, firstOperand, secondOperand);
		}

		/// <summary>
		/// For a nullable type, .Value is read first; null operands are handled by the outer null
		/// checks. Bool, nullable or not, becomes "1"/"0", to match how comparisons treat bool.
		/// </summary>
		private static Expression ConvertObjectValueToStringExpression(Expression valueExpression)
		{
			if (Nullable.GetUnderlyingType(valueExpression.Type) != null)
			{
				valueExpression = Expression.Property(valueExpression, nameof(Nullable<bool>.Value));
			}

			if (valueExpression.Type == typeof(bool))
			{
				return ConvertBoolValueToStringExpression(valueExpression);
			}

			return CreateToStringMethodExpressionCall(valueExpression);
		}

		private static Expression CreateToStringMethodExpressionCall(Expression valueExpression)
		{
			Func<MethodInfo, bool> predicate;
			Expression[] parameters;
			// DateTime uses a fixed invariant pattern with seconds but no fractions or offset;
			// other types use ToString(IFormatProvider) with the invariant culture.
			if (valueExpression.Type == typeof(DateTime))
			{
				predicate = method =>
				{
					var parameterTypes = method.GetParameters();
					return parameterTypes.Length == 2 && parameterTypes[0].ParameterType == typeof(string) &&
						parameterTypes[1].ParameterType == typeof(IFormatProvider);
				};
				parameters = new Expression[]
				{
					Expression.Constant("yyyy-MM-ddTHH:mm:ss", typeof(string)),
					Expression.Constant(CultureInfo.InvariantCulture, typeof(IFormatProvider))
				};
			}
			else
			{
				predicate = method =>
				{
					var parameterTypes = method.GetParameters();
					return parameterTypes.Length == 1 && parameterTypes[0].ParameterType == typeof(IFormatProvider);
				};
				parameters = new Expression[] { Expression.Constant(CultureInfo.InvariantCulture, typeof(IFormatProvider)), };
			}

			// Single() requires exactly one ToString overload matching the predicate, so a type
			// without one throws while the expression is being built, not when it runs.
			var methodToString = valueExpression.Type
				.GetMethods()
				.Where(x => x.Name == "ToString")
				.Where(predicate)
				.Single();

			return Expression.Call(valueExpression, methodToString, parameters);
		}

		private static bool LikeImplementation(string toSearch, string toFind)
		{
			// A dangling '[' or an empty "[]" would not form a valid character class, so such a
			// pattern matches nothing.
			if (IsThereNotClosedOrEmptyBraces(toFind))
			{
				return false;
			}

			// Escapes regex metacharacters except [, ], ^ and *, so brackets keep their class
			// meaning, then turns both * and % into .*. Example: "a*b.c" becomes \Aa.*b\.c\z,
			// anchored to the whole string.
			var pattern = "\\A" + System.Text.RegularExpressions.Regex.Replace(toFind, "\\.|\\$|\\{|\\(|\\||\\)|\\+|\\?|\\\\", ch => "\\" + ch)
				.Replace("*", ".*")
				.Replace("%", ".*") + "\\z";
			// ^ is escaped unless it directly follows [, so a negated class survives while any
			// other caret is literal; e.g. "[^0-9]%" becomes \A[^0-9].*\z.
			pattern = System.Text.RegularExpressions.Regex.Replace(pattern, "(?<!\\[)\\^", ch => "\\" + ch);
			// Singleline lets .* cross line breaks; matching ignores case.
			return System.Text.RegularExpressions.Regex.IsMatch(toSearch, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>
		/// Only a '[' with nothing open starts a class; later '[' characters inside it count as
		/// content, and a ']' with nothing open is ordinary text. Examples: "[]" and "[a" give
		/// true, "[[]" and "a]" give false.
		/// </summary>
		private static bool IsThereNotClosedOrEmptyBraces(string str)
		{
			Queue<char> openedBraces = new Queue<char>();
			List<char> charInBraces = null;
			foreach (char ch in str)
			{
				switch (ch)
				{
					case '[' when openedBraces.Count == 0:
						openedBraces.Enqueue(ch);
						charInBraces = new List<char>();
						continue;
					case ']' when openedBraces.Count > 0:
					{
						if (charInBraces.Count == 0)
						{
							return true;
						}

						openedBraces.Dequeue();
						charInBraces = null;
						continue;
					}
				}

				// charInBraces is null outside a class, so characters there are not collected.
				charInBraces?.Add(ch);
			}

			return openedBraces.Count > 0;
		}

		public override void Visit(NullExpression expression)
		{
			var operand = _expressions.Pop();
			var type = operand.Type;
			// A non-nullable value type can never hold null, so the test is the constant false.
			if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
			{
				_expressions.Push(Expression.Constant(false, typeof(bool?)));
				return;
			}
			// For reference and Nullable<T> types the default is null, so this is operand == null.
			var @default = Expression.Default(type);
			Expression equal = Expression.Equal(operand, @default);
			equal = Expression.Convert(equal, typeof(bool?));
			equal = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(equal, operand);

			_expressions.Push(equal);
		}

		public override void Visit(MethodCallExpression expression)
		{
			// The top of the stack becomes firstOperand and the entry below it secondOperand; at
			// most two entries are popped, whatever the parameter count.
			Expression firstOperand = expression.Parameters.Count >= 1 ? _expressions.Pop() : null;
			Expression secondOperand = expression.Parameters.Count >= 2 ? _expressions.Pop() : null;

			CSharpMethodCallExpressionGeneratorContext context = new CSharpMethodCallExpressionGeneratorContext(
				(string)expression.MethodName,
				_currentItemExpression,
				_currentUserExpression,
				_itemTypeInfo.Name,
				expression.Parameters,
				firstOperand,
				secondOperand);
			// What the call does is decided by the injected generator; its result is pushed like
			// any other operand.
			Expression methodCallExpression = _cSharpMethodGenerator.Generate(context);
			_expressions.Push(methodCallExpression);
		}

		public override void Visit(TrueExpression expression)
		{
			_expressions.Push(Expression.Constant(true, typeof(bool?)));
		}

		public override void Visit(FalseExpression expression)
		{
			_expressions.Push(Expression.Constant(false, typeof(bool?)));
		}

		/// <summary>
		/// Exists, In, Count and variables are no MAC condition entities; the policy validator refuses them.
		/// </summary>
		public override void Visit(ExistsExpression expression) => throw new NotSupportedException(nameof(ExistsExpression));

		public override void Visit(InExpression expression) => throw new NotSupportedException(nameof(InExpression));

		public override void Visit(Count value) => throw new NotSupportedException(nameof(Count));

		public override void Visit(Variable value) => throw new NotSupportedException(nameof(Variable));

		public override void Visit(Constant value)
		{
			// The constant is typed by the runtime type of its value (object for null);
			// comparisons later recast it to the property's type.
			_expressions.Push(Expression.Constant(value.Value));
		}

		public override void Visit(Property value)
		{
			QueryValueType parameterType = ExtractParameterType(value);

			Type type;
			System.Reflection.PropertyInfo propertyInfo;

			// Any alias other than CurrentItem, including null, selects the user parameter.
			var expressionOfCurrentParametr = value.QueryItemProperty.QueryItem.Alias == _currentItemExpression.Name ?
				(Expression)_currentItemExpression : _currentUserExpression;

			// A name known to the permission cache as an item attribute is read from
			// ItemProperties and typed as IEnumerable of the attribute's element type.
			if (parameterType is CollectionType)
			{
				type = NetTypeConverter.GetNetType(((CollectionType)parameterType).OfDataType, false);
				type = typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(type);
				propertyInfo = typeof(ItemWithProperties)
				.GetProperty(nameof(ItemWithProperties.ItemProperties), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			}
			else
			{
				// Extended properties live in ItemXProperties, others in ItemProperties; the data
				// type and required flag choose the .NET type.
				var coreProperty = ConvertToPropertyInfo(value);
				type = NetTypeConverter.GetNetType(coreProperty.DataType, coreProperty.IsRequired);
				propertyInfo = typeof(ItemWithProperties)
				.GetProperty(coreProperty.IsExtended ? nameof(ItemWithProperties.ItemXProperties) : nameof(ItemWithProperties.ItemProperties), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			}

			// Builds Parameter.Dictionary["name"] through the IReadOnlyDictionary<string, object>
			// indexer, then converts the object read to the chosen type.
			Expression value2 = Expression.MakeIndex(Expression.Property(expressionOfCurrentParametr, propertyInfo),
				typeof(IReadOnlyDictionary<string, object>).GetProperty("Item"), new ConstantExpression[]
				{
					Expression.Constant(value.QueryItemProperty.Name)
				});

			_expressions.Push(Expression.Convert(value2, type));
		}

		private QueryValueType ExtractParameterType(Property property)
		{
			// Collection detection goes only by name, through the permission cache.
			bool IsCollection(Property prop)
			{
				return _cachePermissions.GetItemAttributeByName(prop.QueryItemProperty.Name) != null;
			}

			if (IsCollection(property))
			{
				return new CollectionType(_cachePermissions.GetItemAttributeByName(property.QueryItemProperty.Name).Type);
			}
			return new PropertyType(ConvertToPropertyInfo(property).DataType);
		}

		public override void Visit(DbDataModel.Any value)
		{
			VisitAggregationWithPropertyName(value, value.PropertyName);
		}

		public override void Visit(DbDataModel.All value)
		{
			VisitAggregationWithPropertyName(value, value.PropertyName);
		}

		private void VisitAggregationWithPropertyName(Aggregate value, string propertyName)
		{
			// Unlike Visit(Property), a non-empty RefIdPath selects the user, and a null or empty
			// one selects the item.
			var expressionOfCurrentParametr = IsCurrentUser(value) ? _currentUserExpression : _currentItemExpression;

			var propertyInfo = typeof(ItemWithProperties).GetProperty(nameof(ItemWithProperties.ItemProperties), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

			Expression value2 = Expression.MakeIndex(Expression.Property(expressionOfCurrentParametr, propertyInfo),
													typeof(IReadOnlyDictionary<string, object>).GetProperty("Item"), new ConstantExpression[]
													{
														Expression.Constant(propertyName)
													});

			// Generate Expression "ItemProperties["Name"] as HashSet<object>"
			// It should be treated as HashSet, because of the Any expression can have only Item_path or property with Type(PropertyType) that can be converted to Collection(CollectionType)
			_expressions.Push(Expression.Convert(value2, typeof(HashSet<object>)));
		}

		private static bool IsCurrentUser(Aggregate value)
		{
			return value.RefIdPath?.Any() ?? false;
		}

		/// <summary>
		/// Only an aggregate as second operand selects the Any/All path; other shapes use the
		/// scalar comparison.
		/// </summary>
		private void HandleComparing(BinaryExpression expression)
		{
			var rightOpExpression = _expressions.Pop();
			var leftOpExpression = _expressions.Pop();
			var expressionResult = expression.SecondOperand is Aggregate ?
				GetAggregationExpression(expression, leftOpExpression, rightOpExpression) :
				GetNotAggregationExpression(expression, leftOpExpression, rightOpExpression);

			var leftOperand = expression.FirstOperand as Property;
			var rightOperand = expression.SecondOperand as Property;
			// The bool? conversion comes before the X-property checks, which receive the
			// expression read for each property operand.
			expressionResult = Expression.Convert(expressionResult, typeof(bool?));
			if (leftOperand != null)
				expressionResult = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(expressionResult, leftOpExpression);
			if (rightOperand != null)
				expressionResult = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(expressionResult, rightOpExpression);

			_expressions.Push(expressionResult);
		}

		private Expression GetAggregationExpression(BinaryExpression expression, Expression leftOpExpression, Expression rightOpExpression)
		{
			var expressionType = expression.GetType();
			var any = expression.SecondOperand as DbDataModel.Any;
			var all = expression.SecondOperand as DbDataModel.All;
			var constantValue = expression.FirstOperand as Constant;
			// A constant on the left is cast to the type of the property that the derived item
			// attribute points at, matching the cast applied to set elements in the predicate;
			// other left operands keep their type.
			if (constantValue != null)
			{
				var aggregateValue = (Aggregate)expression.SecondOperand;
				var attributePropertyName = any != null ? any.PropertyName : all.PropertyName;
				var currentEntityType = IsCurrentUser(aggregateValue) ? CurrentEntityType.CurrentUser : CurrentEntityType.CurrentItem;
				leftOpExpression = CastConstantExpressionToDerivedAttributeType(attributePropertyName, currentEntityType, constantValue, leftOpExpression);
			}

			string method = any != null ? nameof(AnyImplementation) : nameof(AllImplementation);
			return GenerateCollectionComparisonExpression(expressionType, leftOpExpression, rightOpExpression, method);
		}

		private Expression GetNotAggregationExpression(BinaryExpression expression, Expression leftOpExpression, Expression rightOpExpression)
		{
			var expressionType = expression.GetType();
			var toCorrectProperty = expression.FirstOperand as Property;
			var toCorrectConstant = expression.FirstOperand as Constant;
			var toCorrectProperty2 = expression.SecondOperand as Property;
			var toCorrectConstant2 = expression.SecondOperand as Constant;

			BinaryExpressionToFunctionMap.TryGetValue(expressionType, out var binaryExpressionFunc);

			// If it property && constant expression we should cast constant to the property type

			// the first op is property
			if (toCorrectProperty != null && toCorrectConstant2 != null)
			{
				// The constant is converted to the .NET type and scale taken from the property's
				// metadata.
				rightOpExpression = CastConstantExpressionToPropertyType(toCorrectProperty, toCorrectConstant2, rightOpExpression);
			}
			// the seconde op is property
			else if (toCorrectConstant != null && toCorrectProperty2 != null)
			{
				leftOpExpression = CastConstantExpressionToPropertyType(toCorrectProperty2, toCorrectConstant, leftOpExpression);
			}
			// both ops are properties
			else if (toCorrectProperty != null && toCorrectProperty2 != null)
			{
				// When nullability differs, the non-nullable side is converted to the nullable
				// type, e.g. int? against int makes both int?, since the LINQ comparison factories
				// need matching operand types.
				if (Nullable.GetUnderlyingType(leftOpExpression.Type) != null)
					rightOpExpression = Expression.Convert(rightOpExpression, leftOpExpression.Type);

				if (Nullable.GetUnderlyingType(rightOpExpression.Type) != null)
					leftOpExpression = Expression.Convert(leftOpExpression, rightOpExpression.Type);
			}

			// The operands are saved before the bool and string rewrites, so the null checks below
			// test the original values rather than the derived strings or Compare result.
			var mainLeftOp = leftOpExpression;
			var mainRightOp = rightOpExpression;

			// Correct boolean expressions (0/1 instead of true/false)
			if (leftOpExpression.Type == typeof(bool) || rightOpExpression.Type == typeof(bool))
			{
				// Example: true > false becomes "1" > "0", then, through the string branch,
				// string.Compare("1", "0") > 0, which is true.
				if (ComparisonExpressions.Contains(expressionType))
				{
					leftOpExpression = ConvertBoolValueToStringExpression(leftOpExpression);
					rightOpExpression = ConvertBoolValueToStringExpression(rightOpExpression);
				}
			}

			// Use string compare for string type
			if (leftOpExpression.Type == typeof(string) || rightOpExpression.Type == typeof(string))
			{
				// Rewrites x op y as Compare(x, y) op 0, case-insensitive in the invariant
				// culture; e.g. "abc" = "ABC" gives 0 = 0, true.
				leftOpExpression = Expression.Call(typeof(string),
					"Compare",
					null,
					leftOpExpression, rightOpExpression, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
				rightOpExpression = Expression.Constant(0, typeof(int));
			}

			var comparisonExpression = binaryExpressionFunc.Invoke(leftOpExpression, rightOpExpression);
			comparisonExpression = Expression.Convert(comparisonExpression, typeof(bool?));

			// Each original operand is wrapped with GetNullIfOperandIsNullExpression, the right
			// one first and then the left one, which ends up outermost.
			var result = CSharpExpressionExtensions.GetNullIfOperandIsNullExpression(mainRightOp, comparisonExpression);
			result = CSharpExpressionExtensions.GetNullIfOperandIsNullExpression(mainLeftOp, result);

			return result;
		}

		private static Expression ConvertBoolValueToStringExpression(Expression expression)
		{
			// Expression.IsTrue needs a bool operand; true yields "1", false "0".
			return Expression.Condition(Expression.IsTrue(expression),
				Expression.Constant("1", typeof(string)),
				Expression.Constant("0", typeof(string)));
		}

		private static Expression GenerateCollectionComparisonExpression(Type expressionType, Expression leftOp,
			Expression rightOp, string methodName)
		{
			BinaryExpressionToFunctionMap.TryGetValue(expressionType, out var originalFunction);

			// Builds the predicate x => left op (T)x, where x is a set element and T the left
			// operand's type; e.g. constant 5 with Greater gives x => 5 > (int)x.
			var anyParam = Expression.Parameter(typeof(object), "x");
			Expression anyParamExpression = Expression.Convert(anyParam, leftOp.Type);

			var comparison = originalFunction;
			// A bool left operand and the cast element both become "1"/"0", after which the string
			// branch applies.
			if (leftOp.Type == typeof(bool))
			{
				leftOp = ConvertBoolValueToStringExpression(leftOp);
				anyParamExpression = ConvertBoolValueToStringExpression(anyParamExpression);
			}

			if (leftOp.Type == typeof(string))
			{
				comparison = (leftOper, rightOper) =>
				{
					leftOper = Expression.Call(typeof(string),
						"Compare",
						null,
						leftOper, rightOper, Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
					rightOper = Expression.Constant(0, typeof(int));

					return originalFunction.Invoke(leftOper, rightOper);
				};
			}

			var compareExpressionPredicate = Expression.Lambda(
				comparison.Invoke(leftOp, anyParamExpression),
				new List<ParameterExpression>() { anyParam });

			// The generic argument is the left type after any bool-to-string change, so a bool
			// left operand uses the string instantiation.
			var method = typeof(MacCsharpExpressionVisitor).GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(leftOp.Type);
			return Expression.Call(method, leftOp, rightOp, compareExpressionPredicate);
		}

		/// <summary>
		/// Three-valued Any. An empty set gives false even for a null left, and otherwise a null
		/// left gives null. A non-null element passing the predicate gives true; failing that, a
		/// null element gives null. Example with Equal and left 3: {1, null} gives null, {3, null}
		/// true, {1, 2} false.
		/// </summary>
		private static bool? AnyImplementation<T>(T left, HashSet<object> right, Func<object, bool> predicate)
		{
			if (!right.Any())
			{
				return false;
			}

			if (left == null)
			{
				return null;
			}

			if (right.Any(x => x != null && predicate(x)))
			{
				return true;
			}

			if (right.Contains(null))
			{
				return null;
			}

			return false;
		}

		/// <summary>
		/// Three-valued All. An empty set gives true, and otherwise a null left gives null. Any
		/// non-null element failing the predicate gives false, and then a null element gives null.
		/// Example with Greater and left 3: {1, 2} gives true, {1, 5} false, {1, null} null.
		/// </summary>
		private static bool? AllImplementation<T>(T left, HashSet<object> right, Func<object, bool> predicate)
		{
			if (!right.Any())
			{
				return true;
			}

			if (left == null)
			{
				return null;
			}

			if (right.Any(x => x != null && !predicate(x)))
			{
				return false;
			}

			if (right.Contains(null))
			{
				return null;
			}

			return true;
		}

		private CorePropertyInfo ConvertToPropertyInfo(Property property)
		{
			string itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
			string propertyName = property.QueryItemProperty.Name;
			// Metadata is looked up by the query item's item type id and the property name.
			return _xProperties.GetPropertyInfoForItemType(itemTypeId, propertyName);
		}

		private Expression CastConstantExpressionToPropertyType(Property property, Constant constant,
			Expression constantExpression)
		{
			var propertyInfo = ConvertToPropertyInfo(property);
			return CastConstantExpressionByPropertyInfo(propertyInfo, constant, constantExpression);
		}

		private Expression CastConstantExpressionToDerivedAttributeType(string attributePropertyName, CurrentEntityType currentEntityType,
			Constant constant, Expression constantExpression)
		{
			var itemAttributeInfo = _cachePermissions.GetItemAttributeByName(attributePropertyName);

			// An unknown attribute name stops translation here.
			if (itemAttributeInfo == null)
				throw new InvalidOperationException($"Item Attribute with name {attributePropertyName} is not found");

			// For the user, the User item type is fetched from the item type cache by name;
			// otherwise this visitor's item type is used. Its attribute definition names the
			// destination item type and property whose metadata types the constant.
			var itemTypeInfo = currentEntityType == CurrentEntityType.CurrentUser ? _cacheItemType.GetItemType(CriteriaType.Name, "User") : _itemTypeInfo;
			var itemAttributeDefinitionInfo = itemAttributeInfo.FindItemAttributeDefinition(
				itemTypeInfo);

			var propertyInfo = _xProperties.GetPropertyInfoForItemType(
				itemAttributeDefinitionInfo.DerivedRelationshipInfo.DestinationItemTypeId,
				itemAttributeDefinitionInfo.PropertyName);

			return CastConstantExpressionByPropertyInfo(propertyInfo, constant, constantExpression);
		}

		private Expression CastConstantExpressionByPropertyInfo(CorePropertyInfo propertyInfo, Constant constant,
			Expression constantExpression)
		{
			// Uses the same data type and required flag mapping as Visit(Property), so the cast
			// constant matches the property expression's type.
			var toNetType = NetTypeConverter.GetNetType(propertyInfo.DataType, propertyInfo.IsRequired);
			return _expressionTypeConverter.CastConstantExpressionToType(toNetType, propertyInfo.Scale, constant,
				constantExpression);
		}

		private void HandleGroupExpression(GroupExpression expression, Func<Expression, Expression, Expression> fn)
		{
			int count = expression.Expressions.Count;
			// Popping the children into a second stack reverses them, leaving the first child on
			// top.
			Stack<Expression> stackExpressions = new Stack<Expression>(count);
			for (int i = 0; i < count; ++i)
				stackExpressions.Push(_expressions.Pop());

			// With children A, B, C, the loop forms fn(A, B) and the last line forms fn(fn(A, B),
			// C). The last line pops two entries, so a group needs at least two children.
			while (stackExpressions.Count > 2)
				stackExpressions.Push(fn(stackExpressions.Pop(), stackExpressions.Pop()));

			_expressions.Push(fn(stackExpressions.Pop(), stackExpressions.Pop()));
		}
	}
}
