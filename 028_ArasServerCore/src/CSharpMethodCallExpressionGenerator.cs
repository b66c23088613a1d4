/*
 * Turns a named MacPolicy method call into a LINQ expression tree that, when compiled and run,
 * gives a nullable bool for a current item and a current user, both passed as ItemWithProperties
 * parameters. Generate picks a builder by method name. Each builder reads properties from the two
 * parameters, asks the identity cache for the user's identity ids, or calls one of the private
 * static helpers at the end of the class. Collection arguments arrive as a conversion of an index
 * expression; each builder strips that conversion and converts the index read to HashSet<object>.
 * Results are converted to bool? so that null can mean unknown, and some are wrapped so they yield
 * null when the referenced ItemXProperties key is absent.
 */
using System.Linq.Expressions;
using System.Reflection;
using Aras.QueryBuilder;
using Expression = System.Linq.Expressions.Expression;
using MethodCallExpression = System.Linq.Expressions.MethodCallExpression;
using UnaryExpression = System.Linq.Expressions.UnaryExpression;
using BinaryExpression = System.Linq.Expressions.BinaryExpression;

namespace Aras.Server.Core
{
    namespace AccessControl.Mandatory.CSharpExpressions
    {
        /// <summary>
        /// Holds no state besides its three collaborators, so one instance can build any number of
        /// trees.
        /// </summary>
        internal class CSharpMethodCallExpressionGenerator : ICSharpMethodCallExpressionGenerator
        {
            private readonly IExpressionTypeConverter _expressionTypeConverter;
            private readonly IXPropertyExpressionHandler _xPropertyExpressionHandler;
            /// <summary>
            /// Captured as a constant inside generated trees, so identity lookups run each time a
            /// compiled tree is evaluated, not when the tree is built.
            /// </summary>
            private readonly IUserIdentityCache _userIdentityCache;

            public CSharpMethodCallExpressionGenerator(IExpressionTypeConverter expressionTypeConverter, IXPropertyExpressionHandler xPropertyExpressionHandler, IUserIdentityCache userIdentityCache)
            {
                _userIdentityCache = userIdentityCache;
                _expressionTypeConverter = expressionTypeConverter;
                _xPropertyExpressionHandler = xPropertyExpressionHandler;
            }

            /// <summary>
            /// Each case passes only the context members that its builder needs; for example, only
            /// HasUserVisibilityPolicyAccess reads ItemTypeName, and only Collection.Contains reads
            /// the raw parameter list.
            /// </summary>
            public Expression Generate(CSharpMethodCallExpressionGeneratorContext context)
            {
                Expression retExpression;

                switch (context.MethodName)
                {
                    // The root expression is the identity id, or a collection of ids, to test
                    // against the current user's identities.
                    case "MacPolicy.CurrentUser.IsMemberOf":
                        retExpression = GenerateIsMemberOfMethodExpression(context.RootExpression, context.CurrentUserExpression);
                        break;
                    case "MacPolicy.String.Contains":
                        retExpression = GenerateStringContainsMethodExpression(context.RootExpression, context.FirstChildExpression);
                        break;
                    case "MacPolicy.Collection.IsEmpty":
                        retExpression = GenerateCollectionIsEmptyMethodExpression(context.RootExpression);
                        break;
                    case "MacPolicy.Collection.Overlaps":
                        retExpression = GenerateHandleCollectionOverlapsMethodExpression(context.RootExpression, context.FirstChildExpression);
                        break;
                    case "MacPolicy.Collection.Contains":
                        retExpression = GenerateCollectionContainsMethodExpression(context.RootExpression, context.FirstChildExpression, context.MethodCallExpressionParameters);
                        break;
                    case "MacPolicy.CurrentItem.HasUserVisibilityPolicyAccess":
                        retExpression = GenerateHasUserVisibilityPolicyAccessMethodExpression(context.CurrentItemExpression, context.CurrentUserExpression, context.ItemTypeName);
                        break;
                    // These four cases share one builder and differ only in which parameter is
                    // indexed (item or user) and which dictionary property is read.
                    case "MacPolicy.CurrentItem.IsClassifiedByXClass":
                        retExpression = GenerateXPropertyMethodExpression(context.CurrentItemExpression, "ItemXClassClassifications", context.RootExpression);
                        break;
                    case "MacPolicy.CurrentItem.IsXPropertyDefined":
                        retExpression = GenerateXPropertyMethodExpression(context.CurrentItemExpression, "ItemXPropertyDefinitions", context.RootExpression);
                        break;
                    case "MacPolicy.CurrentUser.IsClassifiedByXClass":
                        retExpression = GenerateXPropertyMethodExpression(context.CurrentUserExpression, "ItemXClassClassifications", context.RootExpression);
                        break;
                    case "MacPolicy.CurrentUser.IsXPropertyDefined":
                        retExpression = GenerateXPropertyMethodExpression(context.CurrentUserExpression, "ItemXPropertyDefinitions", context.RootExpression);
                        break;
                    default:
                        // A method name not listed here throws at build time, so adding a
                        // MacPolicy method requires adding a case.
                        throw new NotSupportedException();
                }

                return retExpression;
            }

            /// <summary>
            /// The choice is made on the static type of the argument: an IEnumerable&lt;string&gt;
            /// is treated as a set of ids, and anything else as a single id. For example, a string
            /// constant takes the second path.
            /// </summary>
            private Expression GenerateIsMemberOfMethodExpression(Expression identityIdExp, ParameterExpression currentUserExpression)
            {
                if (identityIdExp.Type == typeof(IEnumerable<string>))
                {
                    return GenerateIsMemberOfMethodExpressionForMacda(identityIdExp, currentUserExpression);
                }

                return GenerateIsMemberOfMethodExpressionForConstantOrItemProperty(identityIdExp, currentUserExpression);
            }

            // For simple IsMemberOf arguments
            private Expression GenerateIsMemberOfMethodExpressionForConstantOrItemProperty(Expression identityIdExp, ParameterExpression currentUserExpression)
            {
                var currentUserIdExp = GetCurrentUserIdExpression(currentUserExpression);
                Expression identitiesExp = GetUserIdentitiesExpression(currentUserIdExp);

                // Tests whether the identity id is in the set the cache returns for the current
                // user's id.
                Expression isMemberOfExp = Expression.Call(identitiesExp, typeof(ICollection<string>).GetMethod(nameof(ICollection<string>.Contains)), identityIdExp);
                isMemberOfExp = Expression.Convert(isMemberOfExp, typeof(bool?));

                // When the id comes from an ItemXProperties index, the result becomes null if that
                // key is absent on the item; otherwise the expression is returned as it is.
                isMemberOfExp = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(isMemberOfExp, identityIdExp);

                return isMemberOfExp;
            }

            // For MACDA related IsMemberOf calls
            private Expression GenerateIsMemberOfMethodExpressionForMacda(Expression identityIdExp, ParameterExpression currentUserExpression)
            {
                var currentUserIdExp = GetCurrentUserIdExpression(currentUserExpression);
                var currentUserIdentities = GetUserIdentitiesExpression(currentUserIdExp);
                // The argument must be a UnaryExpression wrapping an IndexExpression, or these
                // casts throw InvalidCastException while the tree is built.
                var constant = Expression.Convert(
                    ((IndexExpression)((UnaryExpression)identityIdExp).Operand),
                    typeof(HashSet<object>)
                );
                // At run time the user's identity set is copied to a HashSet<object> and checked
                // for any shared non-null element, so the result is never null before the
                // conversion.
                var intersectResult = Expression.Call(
                    typeof(CSharpMethodCallExpressionGenerator).GetMethod(nameof(ConvertToHashSetAndOverlapsImplementation), BindingFlags.NonPublic | BindingFlags.Static),
                    constant,
                    currentUserIdentities
                );
                return Expression.Convert(intersectResult, typeof(bool?));
            }

            private static Expression GenerateCollectionIsEmptyMethodExpression(Expression rootExpression)
            {
                // The same unwrap rule as the MACDA member-of path applies to the root expression.
                var constant = Expression.Convert(
                    ((IndexExpression)((UnaryExpression)rootExpression).Operand),
                    typeof(HashSet<object>)
                );
                // Selects the Any overload that takes only a source, closed over object, and
                // negates it. For example, an empty set gives Any false, so IsEmpty is true.
                var isMemberOfExp = Expression.IsFalse(Expression.Call(typeof(Enumerable).GetMethods().First(method => method.Name == "Any" && method.GetParameters().Length == 1).MakeGenericMethod(typeof(object)), constant));
                return Expression.Convert(isMemberOfExp, typeof(bool?));
            }

            private static Expression GenerateHandleCollectionOverlapsMethodExpression(Expression rootExpression, Expression firstChildExpression)
            {
                // This cast enforces at build time that the root is a UnaryExpression.
                Expression rightExp = (UnaryExpression)rootExpression;
                var constant = Expression.Convert(
                    ((IndexExpression)((UnaryExpression)firstChildExpression).Operand),
                    typeof(HashSet<object>)
                );

                var constantToCustomCollection = Expression.Convert(
                    ((IndexExpression)((UnaryExpression)rightExp).Operand),
                    typeof(HashSet<object>)
                );

                // The first child is passed as the first set and the root as the second. Overlaps
                // is symmetric, so the order does not change the result.
                var intersectResult = Expression.Call(typeof(CSharpMethodCallExpressionGenerator).GetMethod(nameof(OverlapsImplementation), BindingFlags.NonPublic | BindingFlags.Static), constant, constantToCustomCollection);
                return Expression.Convert(intersectResult, typeof(bool?));
            }

            private Expression GenerateCollectionContainsMethodExpression(Expression rootExpression, Expression firstChildExpression, IList<Value> methodCallExpressionParameters)
            {
                Expression leftExpression = rootExpression;

                UnaryExpression rightUnaryExpression = (UnaryExpression)firstChildExpression;
                // Only when the last call parameter is a literal is the root converted to the
                // element type of the collection, so the value compares equal to the set's
                // elements. For example, the text "5" becomes the int 5 for a set of ints.
                if (methodCallExpressionParameters.Last() is Constant constant)
                {
                    // The collection's static type must have exactly one generic argument, or
                    // Single throws.
                    var type = rightUnaryExpression.Type.GetGenericArguments().Single();
                    leftExpression = _expressionTypeConverter.CastConstantExpressionToType(type, null, constant, leftExpression);
                }

                var right = Expression.Convert(
                    ((IndexExpression)((UnaryExpression)rightUnaryExpression).Operand),
                    typeof(HashSet<object>)
                );
                // The value is boxed to object because ContainsImplementation compares against a
                // HashSet<object>.
                var left = Expression.Convert(
                    leftExpression,
                    typeof(object)
                );

                Expression isMemberOfExp = Expression.Call(typeof(CSharpMethodCallExpressionGenerator).GetMethod(nameof(ContainsImplementation), BindingFlags.NonPublic | BindingFlags.Static), left, right);
                // The presence check only wraps when the left expression is still a conversion of
                // an ItemXProperties index read.
                isMemberOfExp = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(isMemberOfExp, leftExpression);
                return isMemberOfExp;
            }


            /// <summary>
            /// Only User, Identity and Alias item types are supported; any other name throws with
            /// the type name in the message.
            /// </summary>
            private Expression GenerateHasUserVisibilityPolicyAccessMethodExpression(ParameterExpression currentItemExpression, ParameterExpression currentUserExpression, string itemTypeName)
            {
                Expression retVal;
                switch (itemTypeName)
                {
                    case "User":
                        retVal = HandleHasUserVisibilityPolicyAccessMethodForUserItemType(currentItemExpression, currentUserExpression);
                        break;
                    case "Identity":
                        retVal = HandleHasUserVisibilityPolicyAccessMethodForIdentityItemType(currentItemExpression, currentUserExpression);
                        break;
                    case "Alias":
                        retVal = HandleHasUserVisibilityPolicyAccessMethodForAliasItemType(currentItemExpression, currentUserExpression);
                        break;
                    default:
                        throw new NotSupportedException("HasUserVisibilityPolicyAccess is not supported by " + itemTypeName);
                }

                return retVal;
            }

            private static Expression GetUserVisibilityPolicyAccessIdentityIdsExpression(ParameterExpression currentItemExpression)
            {
                // The list of identity ids named on the current item, used to grant visibility to
                // their members.
                System.Reflection.PropertyInfo currentItemPropertyInfo = typeof(ItemWithProperties).GetProperty("UserVisibilityIdentityIds", BindingFlags.Instance | BindingFlags.Public);
                return Expression.Property(currentItemExpression, currentItemPropertyInfo);
            }

            // data_source_user.id = <current_user_id>
            // or User/current user is in DataSource(User).user_visibility_policy_accesss
            private Expression HandleHasUserVisibilityPolicyAccessMethodForUserItemType(ParameterExpression currentItemExpression, ParameterExpression currentUserExpression)
            {
                // Compares the item's "id" with the user's "id"; both are read as strings, so this
                // is string equality.
                BinaryExpression currentItemIdIsCurrentUserIdExpression = Expression.Equal(GetCurrentItemIdExpression(currentItemExpression), GetCurrentUserIdExpression(currentUserExpression));

                Expression identityIdsExp = GetUserVisibilityPolicyAccessIdentityIdsExpression(currentItemExpression);
                Expression isCurrentUserWithVisibilityPolicyAccessExp = GetIsCurrentUserInIdentitiesExpression(identityIdsExp, currentUserExpression);
                // OrElse skips the cache lookup when the item is the user themself.
                return Expression.Convert(Expression.OrElse(currentItemIdIsCurrentUserIdExpression, isCurrentUserWithVisibilityPolicyAccessExp), typeof(bool?));
            }

            // data_source_identity.is_alias.IsFalse
            // or data_source_identity.id is one of the current user's identities
            // or current user is in DataSource(Identity).user_visibility_policy_accesss
            private Expression HandleHasUserVisibilityPolicyAccessMethodForIdentityItemType(ParameterExpression currentItemExpression, ParameterExpression currentUserExpression)
            {
                // The is_alias value must be a boxed bool for this unboxing conversion to succeed
                // when the tree runs.
                Expression isIdentityNotAlias = Expression.IsFalse(GetCurrentItemPropertyExpression<bool>("is_alias", currentItemExpression));
                Expression currentItemIdExpression = GetCurrentItemIdExpression(currentItemExpression);
                Expression currentUserIdExpression = GetCurrentUserIdExpression(currentUserExpression);

                Expression isIdentityMemberOfExp = Expression.Call(GetUserIdentitiesExpression(currentUserIdExpression), typeof(ICollection<string>).GetMethod(nameof(ICollection<string>.Contains)), currentItemIdExpression);
                Expression identityIdsExp = GetUserVisibilityPolicyAccessIdentityIdsExpression(currentItemExpression);
                Expression isCurrentUserInIdentityIdsExp = GetIsCurrentUserInIdentitiesExpression(identityIdsExp, currentUserExpression);

                // The three tests run left to right and stop at the first true one, so an identity
                // that is not an alias never triggers an identity lookup.
                return Expression.Convert(Expression.OrElse(Expression.OrElse(isIdentityNotAlias, isIdentityMemberOfExp), isCurrentUserInIdentityIdsExp), typeof(bool?));

            }

            // related_id is one of the current user's identities
            // or User/current user is in DataSource(Alias).user_visibility_policy_accesss
            private Expression HandleHasUserVisibilityPolicyAccessMethodForAliasItemType(ParameterExpression currentItemExpression, ParameterExpression currentUserExpression)
            {
                // For an Alias, related_id holds the id of the identity being aliased.
                Expression relatedIdExpression = GetCurrentItemPropertyExpression<string>("related_id", currentItemExpression);
                Expression currentUserIdExpression = GetCurrentUserIdExpression(currentUserExpression);

                // True when the aliased identity is one of the current user's identities.
                MethodCallExpression isAliasMemberOfExp = Expression.Call(GetUserIdentitiesExpression(currentUserIdExpression), typeof(ICollection<string>).GetMethod(nameof(ICollection<string>.Contains)), relatedIdExpression);

                Expression identityIdsExp = GetUserVisibilityPolicyAccessIdentityIdsExpression(currentItemExpression);
                Expression isCurrentUserInIdentityIdsExp = GetIsCurrentUserInIdentitiesExpression(identityIdsExp, currentUserExpression);
                return Expression.Convert(Expression.OrElse(isAliasMemberOfExp, isCurrentUserInIdentityIdsExp), typeof(bool?));
            }

            private Expression GenerateStringContainsMethodExpression(Expression rootExpression, Expression firstChildExpression)
            {
                Expression leftExpression = rootExpression;
                Expression rightExpression = firstChildExpression;

                // IsNullOrEmpty also accepts null, so both checks guard the IndexOf call below.
                var isRight = Expression.Not(Expression.Call(typeof(string), nameof(String.IsNullOrEmpty), null, rightExpression));
                var isLeft = Expression.Not(Expression.Call(typeof(string), nameof(String.IsNullOrEmpty), null, leftExpression));

                // The first child is the string searched and the root is the text looked for,
                // compared case-insensitively under the invariant culture. For example, root "ab"
                // and child "xABy" give index 1, so the result is true.
                var stringContainsExpression = Expression
                     .Call(rightExpression, typeof(string)
                         .GetMethod(nameof(String.IndexOf), new Type[] { typeof(string), typeof(StringComparison) }),
                         leftExpression,
                         Expression.Constant(StringComparison.InvariantCultureIgnoreCase));
                // AndAlso stops at the first empty or null operand, so IndexOf runs only on
                // non-empty strings; an empty operand gives false.
                Expression isMemberOfExp = Expression.AndAlso(Expression.AndAlso(
                    isRight,
                    isLeft),
                    Expression.GreaterThanOrEqual(stringContainsExpression, Expression.Constant(0)));
                isMemberOfExp = Expression.Convert(isMemberOfExp, typeof(bool?));

                // The left operand's null wrapper is applied first, and the right operand's
                // wrapper is then placed around that result.
                var leftPropertyValueIsNullExp = leftExpression.GetNullIfOperandIsNullExpression(isMemberOfExp);
                isMemberOfExp = rightExpression.GetNullIfOperandIsNullExpression(leftPropertyValueIsNullExp);

                // Both operands get the ItemXProperties presence check; the left one ends up as
                // the outermost condition.
                isMemberOfExp = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(isMemberOfExp, rightExpression);
                isMemberOfExp = _xPropertyExpressionHandler.HandleExpressionWithCheckXPropertyPresence(isMemberOfExp, leftExpression);


                return isMemberOfExp;
            }

            private static Expression GenerateXPropertyMethodExpression(ParameterExpression currentUserOrItem, string propertyNameOfCollection, Expression rootExpression)
            {
                return BuildExpressionRelatedToXPropertyMethods(rootExpression, currentUserOrItem, propertyNameOfCollection);
            }
            private static Expression BuildExpressionRelatedToXPropertyMethods(Expression currentExpression, ParameterExpression currentUserOrItem, string propertyNameOfCollection)
            {
                // Indexes the chosen IReadOnlyDictionary<string, bool> property with the root
                // expression. For example, IsClassifiedByXClass with root "c1" reads
                // ItemXClassClassifications["c1"]. A key that is not present throws
                // KeyNotFoundException from the indexer.
                return Expression.Convert(
                    Expression.MakeIndex(
                        Expression.Property(currentUserOrItem, typeof(ItemWithProperties).GetProperty(propertyNameOfCollection, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)),
                        typeof(IReadOnlyDictionary<string, bool>).GetProperty("Item"), new[] { currentExpression }
                    ),
                    typeof(bool?)
                );
            }

            /// <summary>
            /// Returns three-valued, SQL-like membership. For example, "a" in {"b", null} gives
            /// null, "a" in {"a"} gives true, and "a" in {"b"} gives false.
            /// </summary>
            private static bool? ContainsImplementation(object left, HashSet<object> right)
            {
                // An empty set gives false before the null check, so even a null value counts as
                // not contained.
                if (!right.Any())
                    return false;

                if (left == null)
                    return null;

                if (right.Contains(left))
                    return true;

                // A null element in the set makes a miss unknown rather than false.
                if (right.Contains(null))
                    return null;

                return false;

            }

            private Expression GetIsCurrentUserInIdentitiesExpression(Expression identities, ParameterExpression currentUserExpression)
            {
                var currentUserIdExp = GetCurrentUserIdExpression(currentUserExpression);
                Expression identitiesExp = GetUserIdentitiesExpression(currentUserIdExp);

                // True when the user's identity set shares any id with the given list; the set's
                // own Overlaps does the comparison.
                return Expression.Call(identitiesExp, typeof(ISet<string>).GetMethod(nameof(ISet<string>.Overlaps)), identities);
            }

            /// <summary>
            /// Reads ItemProperties["id"] from the user and casts it to string. At run time a
            /// missing key throws KeyNotFoundException, and a non-string value throws
            /// InvalidCastException.
            /// </summary>
            private static Expression GetCurrentUserIdExpression(ParameterExpression currentUserExpression)
            {
                return Expression.Convert(
                    Expression.MakeIndex(
                        Expression.Property(currentUserExpression, typeof(ItemWithProperties).GetProperty("ItemProperties", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)),
                        typeof(IReadOnlyDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant("id") }
                    ),
                    typeof(string)
                );
            }

            private static Expression GetCurrentItemIdExpression(ParameterExpression currentItemExpression)
            {
                return Expression.Convert(
                    Expression.MakeIndex(
                        Expression.Property(currentItemExpression, typeof(ItemWithProperties).GetProperty("ItemProperties", BindingFlags.Instance | BindingFlags.Public)),
                        typeof(IReadOnlyDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant("id") }
                    ),
                    typeof(string)
                );
            }

            /// <summary>
            /// Generic form of the item id reader; T decides the run-time cast of the property
            /// value, so the stored value must be of that type.
            /// </summary>
            private static Expression GetCurrentItemPropertyExpression<T>(string propertyName, ParameterExpression currentItemExpression)
            {
                return Expression.Convert(
                    Expression.MakeIndex(
                        Expression.Property(currentItemExpression, typeof(ItemWithProperties).GetProperty("ItemProperties", BindingFlags.Instance | BindingFlags.Public)),
                        typeof(IReadOnlyDictionary<string, object>).GetProperty("Item"), new[] { Expression.Constant(propertyName) }
                    ),
                    typeof(T)
                );
            }

            private MethodCallExpression GetUserIdentitiesExpression(Expression userIdExpression)
            {
                // The cache is typed by its run-time class, and the interface method is called on
                // it.
                var userIdentityCacheParam = Expression.Constant(_userIdentityCache, _userIdentityCache.GetType());
                // The second argument to GetIdentityIdsByUserId is always false here.
                var explicitOnlyExpr = Expression.Constant(false);
                return Expression.Call(userIdentityCacheParam, typeof(IUserIdentityCache).GetMethod(nameof(IUserIdentityCache.GetIdentityIdsByUserId)), userIdExpression, explicitOnlyExpr);
            }

            /// <summary>
            /// Probes the larger set once for each element of the smaller one. For example, sets of
            /// 2 and 5 elements cost at most 2 lookups. Null elements of the smaller set are
            /// skipped, so null never counts as a shared element.
            /// </summary>
            private static bool OverlapsImplementation(HashSet<object> leftHashSet, HashSet<object> rightHashSet)
            {
                var smallerHashSet = leftHashSet.Count > rightHashSet.Count ? rightHashSet : leftHashSet;
                var largerHashSet = leftHashSet.Count > rightHashSet.Count ? leftHashSet : rightHashSet;

                foreach (var element in smallerHashSet)
                {
                    if (element == null)
                        continue;

                    if (largerHashSet.Contains(element))
                        return true;
                }

                return false;
            }

            private static bool ConvertToHashSetAndOverlapsImplementation(HashSet<object> leftHashSet, ISet<string> rightISet)
            {
                // The copy lets the user's string set be compared with the HashSet<object> of ids
                // by the shared helper.
                var rightHashSet = new HashSet<object>(rightISet);
                return OverlapsImplementation(leftHashSet, rightHashSet);
            }
        }
    }
}
