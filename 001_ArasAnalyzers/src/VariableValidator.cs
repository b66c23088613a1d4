/*
 * Reports a diagnostic when a string argument of a configured method call is built from parts that
 * the code cannot link only to escaping calls, types in _trustedTypes or members in _whiteList.
 * AnalyzeNode is the entry point. It matches the called method against _analyzableMethods, reads
 * the configured argument, splits it with UnsafeExpressionExtractor and passes each part to
 * IsNodeVulnerable. That method resolves the part to a symbol and dispatches by symbol kind.
 * Fields, parameters, properties and locals are traced back through their initializer and through
 * earlier assignments in the same member, and those assignment parts re-enter IsNodeVulnerable
 * recursively. AnalyzeNode sets _analyzedInvocation, and the span checks in the helpers read it,
 * so it must be set before any of them run.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Analyzers.Extensions;
using Aras.Analyzers.Helpers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Analyzers
{
    /// <summary>Validates the usage of unsafe string/reference variables.</summary>
    internal class VariableValidator
    {
        /// <summary>List containing the types considered as safe.</summary>
        private readonly IReadOnlyCollection<INamedTypeSymbol> _trustedTypes;

        /// <summary>List containing the method which escape the analyzed object.</summary>
        private readonly IReadOnlyCollection<KnownSignature> _escapingSignatures;

        /// <summary>List containing the method and types allowed to use the analyzed object without escaping it.</summary>
        private readonly IReadOnlyCollection<KnownSignature> _whiteList;

        /// <summary>List containing the method whose variable/reference parameters are to be analyzed.</summary>
        private readonly IReadOnlyCollection<AnalyzableMethod> _analyzableMethods;

        /// <summary>Diagnostic descriptor used to generate a warning on a specific node.</summary>
        private readonly DiagnosticDescriptor _diagnosticDescriptor;

        /// <summary>Contains the node holding the call to an analyzable method.</summary>
        private SyntaxNode _analyzedInvocation;

        /// <summary>Contains all the symbols already analyzed, to avoid analysis loop.</summary>
        private readonly ISet<ISymbol> _analyzedSymbols = new HashSet<ISymbol>();

        /// <summary>
        /// Keeps references to the four lookup collections and to the descriptor. Every method
        /// after this only reads them.
        /// </summary>
        internal VariableValidator(IReadOnlyCollection<INamedTypeSymbol> trustedTypes, IReadOnlyCollection<KnownSignature> escapingMethods, 
            IReadOnlyCollection<KnownSignature> whiteList, IReadOnlyCollection<AnalyzableMethod> analyzableMethods, DiagnosticDescriptor diagnosticDescriptor)
        {
            _trustedTypes = trustedTypes;
            _escapingSignatures = escapingMethods;
            _whiteList = whiteList;
            _analyzableMethods = analyzableMethods;
            _diagnosticDescriptor = diagnosticDescriptor;
        }

        /// <summary>Analyzes a node for variable/reference usage vulnerability.</summary>
        internal void AnalyzeNode(SyntaxNodeAnalysisContext context)
        {
            // Null means the invoked symbol is not a method, or it matches no entry in
            // _analyzableMethods. Otherwise the value is the parameter index that the entry names.
            var argumentIndex = GetAnalyzableArgumentForValidMethodSignature(context);

            if (argumentIndex == null)
            {
                return;
            }

            // Set before the helpers run, because GetNodeReassignments and
            // IsExpressionPassedToUntrustedMethod compare spans against this node so they only
            // look at code before the call.
            _analyzedInvocation = context.Node;

            // Only string parameters are analyzed. An index beyond the method's parameter list
            // also stops here.
            if (!IsValidArgumentTypeForAnalysis(_analyzedInvocation, (int) argumentIndex, context))
            {
                return;
            }

            // Null when the call site has fewer arguments than the index, for example when an
            // optional parameter is left out.
            var analyzableArgument = GetAnalyzableArgument((InvocationExpressionSyntax) _analyzedInvocation, argumentIndex);

            if (analyzableArgument == null)
            {
                return;
            }


            // Check each of the words in the expression
            foreach (var expressionSyntax in UnsafeExpressionExtractor.GetExpressionSplitSyntax(analyzableArgument.Expression)
                                              .Where(arg => !string.IsNullOrWhiteSpace(arg.ToString())).Where(expression => IsNodeVulnerable(expression, context)))
            {
                // Parts whose text is blank are dropped first. Each part that is still reported
                // gives its own diagnostic at the whole invocation's location, with the part's
                // text as a message argument, so Run(x + y) with both x and y reported yields two
                // diagnostics at one location.
                context.ReportDiagnostic(Diagnostic.Create(_diagnosticDescriptor, context.Node.GetLocation(), _diagnosticDescriptor.Description, expressionSyntax.ToString()));
            }
        }

        /// <summary>Tells whether the node is dangerous or not.</summary>
        private bool IsNodeVulnerable(SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // A part nested anywhere inside an escaping call is never reported, and no symbol is
            // looked up for it.
            if (IsEscaped(node, context))
            {
                return false;
            }

            // When the part is the callee of a call, as with GetValue in GetValue(), the
            // invocation node is used instead so that the lookup resolves the method.
            node = node.Parent.IsKind(SyntaxKind.InvocationExpression) ? node.Parent : node;

            if (node.IsKind(SyntaxKind.ElementAccessExpression))
            {
                // For an indexer access such as items[i], the first identifier in the subtree
                // (items) is used in place of the whole expression.
                node = node.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().FirstOrDefault();
            }

            var nodeSymbol = context.SemanticModel.GetSymbolInfo(node).Symbol;
            // A symbol is followed only once per validator instance, and a repeat returns false
            // here. This ends cycles such as a = b; b = a. A null symbol is added like any other,
            // so later unresolved parts also return false at this point.
            if (!_analyzedSymbols.Add(nodeSymbol)) return false;

            // A name that is passed by ref or out to a method outside every configured list before
            // the analyzed call is reported at once. Such a method may assign any value to it.
            if (IsExpressionPassedToUntrustedMethod(node as IdentifierNameSyntax, context))
            {
                return true;
            }

            // Dispatches to the overload for the symbol's kind. Any other kind, or a null symbol,
            // falls through to true.
            switch (nodeSymbol?.Kind)
            {
                case SymbolKind.Field:
                    return IsNodeVulnerable((IFieldSymbol) nodeSymbol, node, context);
                case SymbolKind.Parameter:
                    return IsNodeVulnerable((IParameterSymbol) nodeSymbol, node, context);
                case SymbolKind.Method:
                    return IsNodeVulnerable((IMethodSymbol) nodeSymbol);
                case SymbolKind.Property:
                    return IsNodeVulnerable((IPropertySymbol) nodeSymbol, node, context);
                case SymbolKind.Local:
                    return IsNodeVulnerable((ILocalSymbol) nodeSymbol, node, context);
            }

            return true;
        }

        /// <summary>
        /// Checks whether the current method signature is at least partially contained in one of the analyzable methods signatures
        /// and if so returns the index of the parameter to analyze.
        /// </summary>
        private int? GetAnalyzableArgumentForValidMethodSignature(SyntaxNodeAnalysisContext context)
        {
            // context.Node is the analyzed invocation. A call that does not bind gives no method
            // symbol and ends here.
            var methodSymbol = context.SemanticModel.GetSymbolInfo(context.Node).Symbol as IMethodSymbol;
            var typeSymbol = methodSymbol?.ContainingType;

            if (typeSymbol == null)
            {
                return null;
            }

            // ReSharper disable once LoopCanBeConvertedToQuery
            // Imo, it would be counterproductive
            foreach (var analyzableMethod in _analyzableMethods)
            {
                // The first entry wins when its type equals the called method's type, or the
                // called type passes DerivesFrom against it, and the names match. Parameter lists
                // are not compared, so every overload of a matched name uses the same index.
                if ((typeSymbol.DerivesFrom(analyzableMethod.ContainingType) || typeSymbol.Equals(analyzableMethod.ContainingType)) 
                    && methodSymbol.Name.Equals(analyzableMethod.Name))
                {
                    return analyzableMethod.AnalyzableParameter;
                }
            }

            return null;
        }

        /// <summary>Checks whether the only expression of a node is passed as parameter to an unknown method or not.</summary>
        private bool IsExpressionPassedToUntrustedMethod(IdentifierNameSyntax node, SyntaxNodeAnalysisContext context)
        {
            if (node == null)
            {
                return false;
            }

            // Collects the arguments in the enclosing member that contain an identifier with the
            // same value as node, start before the end of the analyzed call and carry ref or out.
            // Matching is by identifier value, not by symbol, so a variable with the same name in
            // another scope of the member counts too.
            var matchingArgumentsList = node.Ancestors(ascendOutOfTrivia: true)
                                            .OfType<MemberDeclarationSyntax>().First()
                                            .DescendantNodes(n => true)
                                            .OfType<IdentifierNameSyntax>()
                                            .Where(syntax => syntax.Identifier.Value.Equals(node.Identifier.Value))
                                            .Select(syntax => syntax.Ancestors(ascendOutOfTrivia: true)
                                                                    .OfType<ArgumentSyntax>()
                                                                    .FirstOrDefault())
                                            .Where(argument => argument != null && argument.SpanStart < _analyzedInvocation.Span.End && !argument.RefOrOutKeyword.IsKind(SyntaxKind.None));

            // Requires the same name and exactly the same containing type. Derived types are not
            // accepted here.
            bool SignatureMatches(KnownSignature signature, IMethodSymbol methodSymbol) =>
                signature.Name.Equals(methodSymbol?.Name) && signature.ContainingType?.Equals(methodSymbol?.ContainingType) == true;

            return matchingArgumentsList.Any(
                argument =>
                {
                    // The nearest enclosing invocation is taken as the method that receives the
                    // ref or out argument.
                    var invocation = argument.Ancestors(ascendOutOfTrivia: true)
                                             .OfType<InvocationExpressionSyntax>()
                                             .First();

                    var methodSymbol = context.SemanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol;

                    var isEscapedSignature = _escapingSignatures.Any(escaper => SignatureMatches(escaper, methodSymbol));

                    var isUsingTrustedType = isEscapedSignature || _trustedTypes.Any(type => type.Equals(methodSymbol?.ContainingType));

                    var isUsingAnalyzableMethod = isUsingTrustedType || _analyzableMethods.Any(methodSignature => SignatureMatches(methodSignature, methodSymbol));

                    var isUsingWhitelistedMethod = isUsingAnalyzableMethod || _whiteList.Any(whiteListEntry => SignatureMatches(whiteListEntry, methodSymbol));

                    // Each flag already includes the ones before it. The lambda is therefore true
                    // only when the receiving method matches none of _escapingSignatures,
                    // _trustedTypes, _analyzableMethods or _whiteList.
                    return !(isEscapedSignature || isUsingTrustedType || isUsingAnalyzableMethod || isUsingWhitelistedMethod);
                });
        }

        /// <summary>Checks whether the node's corresponding symbol has already been escaped.</summary>
        private bool IsNodeValidSecuritySignature(ISymbol nodeSymbol)
        {
            // A null symbol, or one without a containing type, gives false.
            var typeSymbol = nodeSymbol?.ContainingType;

            if (typeSymbol == null)
            {
                return false;
            }

            // True when an escaping entry's type equals the symbol's containing type, or that type
            // passes DerivesFrom against it, and the entry's name equals the symbol's name.
            return _escapingSignatures.Where(
                                          escapingMethodSignature => typeSymbol.DerivesFrom(escapingMethodSignature.ContainingType) || typeSymbol.Equals(escapingMethodSignature.ContainingType))
                                      .Any(escapingMethodSignature => nodeSymbol.Name.Equals(escapingMethodSignature.Name));
        }

        /// <summary>Checks whether the node or one of its children is inside an escaping method or not.</summary>
        private bool IsEscaped(SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Every invocation ancestor is checked, not only the nearest one. If Escape is listed
            // in _escapingSignatures, the x in Escape(Format(x)) counts as escaped even though it
            // passes through Format first.
            return node.Ancestors(ascendOutOfTrivia: true).OfType<InvocationExpressionSyntax>().Any(
                ancestor =>
                {
                    var methodSymbol = context.SemanticModel.GetSymbolInfo(ancestor).Symbol;
                    return IsNodeValidSecuritySignature(methodSymbol);
                });
        }

        /// <summary>Checks whether the node or one of its children is escaped by calling a white listed method or not.</summary>
        private bool IsNodeWhiteListed(ISymbol nodeSymbol)
        {
            var containingType = nodeSymbol?.ContainingType;

            if (containingType == null)
            {
                return false;
            }

            // True when the containing type is in _trustedTypes, or when a _whiteList entry has
            // exactly that type and the same member name. Unlike IsNodeValidSecuritySignature,
            // derived types do not count.
            return _trustedTypes.Any(type => type.Equals(containingType)) ||
                   _whiteList.Any(method => containingType.Equals(method.ContainingType) && method.Name.Equals(nodeSymbol.Name));
        }

        /// <summary>
        /// For an array, the element type is returned, so a string[] field is judged as string.
        /// Types that are not INamedTypeSymbol give null, for example type parameters or the
        /// element of a jagged array such as string[][].
        /// </summary>
        private static INamedTypeSymbol GetReturningType(IFieldSymbol fieldSymbol)
        {
            return fieldSymbol.Type.TypeKind != TypeKind.Array
                ? fieldSymbol.Type as INamedTypeSymbol
                : ((IArrayTypeSymbol) fieldSymbol.Type).ElementType as INamedTypeSymbol;
        }

        /// <summary>
        /// Same rule as for fields, applied to a local's declared type.
        /// </summary>
        private static INamedTypeSymbol GetReturningType(ILocalSymbol localSymbol)
        {
            return localSymbol.Type.TypeKind != TypeKind.Array
                ? localSymbol.Type as INamedTypeSymbol
                : ((IArrayTypeSymbol) localSymbol.Type).ElementType as INamedTypeSymbol;
        }

        /// <summary>
        /// Same rule, applied to a parameter's declared type.
        /// </summary>
        private static INamedTypeSymbol GetReturningType(IParameterSymbol parameterSymbol)
        {
            return parameterSymbol.Type.TypeKind != TypeKind.Array
                ? parameterSymbol.Type as INamedTypeSymbol
                : ((IArrayTypeSymbol) parameterSymbol.Type).ElementType as INamedTypeSymbol;
        }

        /// <summary>
        /// Same rule, applied to a property's type.
        /// </summary>
        private static INamedTypeSymbol GetReturningType(IPropertySymbol propertySymbol)
        {
            return propertySymbol.Type.TypeKind != TypeKind.Array
                ? propertySymbol.Type as INamedTypeSymbol
                : ((IArrayTypeSymbol) propertySymbol.Type).ElementType as INamedTypeSymbol;
        }

        /// <summary>
        /// Uses the return type, so a method is judged by what it returns rather than by its
        /// arguments.
        /// </summary>
        private static INamedTypeSymbol GetReturningType(IMethodSymbol methodSymbol)
        {
            return methodSymbol.ReturnType.TypeKind != TypeKind.Array
                ? methodSymbol.ReturnType as INamedTypeSymbol
                : ((IArrayTypeSymbol) methodSymbol.ReturnType).ElementType as INamedTypeSymbol;
        }

        /// <summary>Checks whether the node's return type is a trusted one or not.</summary>
        private bool HasValidReturnType(ISymbol nodeSymbol)
        {
            INamedTypeSymbol returnType;

            // Events, and any other symbol kind, are never matched against _trustedTypes.
            switch (nodeSymbol.Kind)
            {
                case SymbolKind.Field:
                    returnType = GetReturningType((IFieldSymbol) nodeSymbol);
                    break;
                case SymbolKind.Local:
                    returnType = GetReturningType((ILocalSymbol) nodeSymbol);
                    break;
                case SymbolKind.Parameter:
                    returnType = GetReturningType((IParameterSymbol) nodeSymbol);
                    break;
                case SymbolKind.Property:
                    returnType = GetReturningType((IPropertySymbol) nodeSymbol);
                    break;
                case SymbolKind.Method:
                    returnType = GetReturningType((IMethodSymbol) nodeSymbol);
                    break;
                default:
                    return false;
            }

            // A null type, which comes from the non-named cases above, gives false. Otherwise the
            // type must equal an entry in _trustedTypes exactly.
            return returnType != null && _trustedTypes.Any(type => returnType.Equals(type));
        }

        /// <summary>Checks whether at least one of the node's assignment expressions is unsafe.</summary>
        private bool IsAnyAssignmentVulnerable(SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Finds the declaration syntax of the node's symbol, such as a variable declarator or
            // a foreach statement.
            var nodeDeclaration = GetNodeDeclaringSyntax(node, context);
            if (nodeDeclaration != null && nodeDeclaration.SyntaxTree != context.SemanticModel.SyntaxTree)
            {
                // A declaration in another syntax tree is dropped, because the context's semantic
                // model only binds nodes from its own tree.
                nodeDeclaration = null;
            }
            var reAssignmentsList = GetNodeReassignments(node, context);

            // Parts that resolve to the node's own name are skipped, such as x in x = x + y. The
            // variable is reported when any remaining initializer or reassignment part is
            // reported.
            return GetResultingAssignmentsExpressionsList(nodeDeclaration, reAssignmentsList)
                   .Where(expression => !AreNodeSymbolsEqual(node, expression, context))
                   .Any(expression => IsNodeVulnerable(expression, context));
        }

        /// <summary>Checks whether the node symbol is frankly used in conjunction with an escaping method.</summary>
        private bool IsNodeSelfEscaped(SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Looks only at the reassignment parts that name the node itself, such as x in x =
            // Escape(x). It is true when one of them sits inside an escaping call.
            return GetNodeReassignments(node, context).Where(expression => AreNodeSymbolsEqual(node, expression, context))
                                                      .Any(expression => IsEscaped(expression, context));
        }

        /// <summary>
        /// Returns an aggregated list of expressions assigned to the declared symbol during its initialization
        /// and thanks to reassignment expressions.
        /// </summary>
        private static IEnumerable<ExpressionSyntax> GetResultingAssignmentsExpressionsList(SyntaxNode variableDeclarator,
                                                                                            IEnumerable<ExpressionSyntax> reAssignments)
        {
            var initializationExpressions = new List<ExpressionSyntax>();

            // A null declarator, or any kind other than the two below, adds no initializer parts.
            // Such a symbol is judged only by its reassignments.
            switch (variableDeclarator?.Kind())
            {
                case SyntaxKind.VariableDeclarator:
                {
                    var initializationExpression =
                        UnsafeExpressionExtractor.GetExpressionSplitSyntax(((VariableDeclaratorSyntax) variableDeclarator)
                           .Initializer?.Value);
                    if (initializationExpression != null)
                    {
                        initializationExpressions.AddRange(initializationExpression);
                    }
                    break;
                }
                case SyntaxKind.ForEachStatement:
                {
                    var initializationExpression =
                        UnsafeExpressionExtractor.GetExpressionSplitSyntax(((CommonForEachStatementSyntax) variableDeclarator).Expression);
                    if (initializationExpression != null)
                    {
                        initializationExpressions.AddRange(initializationExpression);
                    }
                    break;
                }
            }

            initializationExpressions = initializationExpressions.Concat(reAssignments).ToList();

            // Null entries from either source are dropped here.
            return initializationExpressions.Where(expression => expression != null);
        }

        /// <summary>Returns the node's symbol initialization expression <see cref="SyntaxNode"/>.</summary>
        private static SyntaxNode GetNodeDeclaringSyntax(SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            var symbol = context.SemanticModel?.GetSymbolInfo(node).Symbol;
            // Only the first declaring reference is used. Symbols declared in metadata have none
            // and give null.
            return symbol?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
        }

        /// <summary>Returns the list of the node's symbol's reassignment expressions.</summary>
        private IEnumerable<ExpressionSyntax> GetNodeReassignments(SyntaxNode nodeDeclaration,
                                                                   SyntaxNodeAnalysisContext context)
        {
            // Scans the whole enclosing member for assignments, including compound ones such as x
            // += y, that start before the analyzed call. Each is linked by the first identifier on
            // its left side, so obj.Name = y is linked to obj. Every right side is split into
            // parts. Assignments made in other members are not seen.
            return nodeDeclaration.Ancestors(ascendOutOfTrivia: true)
                                  .OfType<MemberDeclarationSyntax>().First()
                                  .DescendantNodes(n => true)
                                  .OfType<AssignmentExpressionSyntax>()
                                  .Where(assignment => assignment.SpanStart < _analyzedInvocation.SpanStart)
                                  .Where(assignment => AreNodeSymbolsEqual(
                                      assignment.Left.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                                                .FirstOrDefault(), nodeDeclaration, context))
                                  .SelectMany(assignment => UnsafeExpressionExtractor.GetExpressionSplitSyntax(assignment.Right));
        }

        /// <summary>We have to make sure that we get the proper assignment and not another one.</summary>
        private static ArgumentSyntax GetAnalyzableArgument(InvocationExpressionSyntax invocationExpressionNode, int? argumentIndex)
        {
            // A null index makes the comparison false, so the method returns null.
            return invocationExpressionNode.ArgumentList?.Arguments.Count > argumentIndex
                ? invocationExpressionNode.ArgumentList?.Arguments[(int) argumentIndex]
                : null;
        }

        /// <summary>Checks whether 2 nodes are the same (the names are compared) or not.</summary>
        private static bool AreNodeSymbolsEqual(SyntaxNode node1, SyntaxNode node2, SyntaxNodeAnalysisContext context)
        {
            var semanticModel = context.SemanticModel;

            var symbol1 = node1?.GetDeclaredOrReferencedSymbol(semanticModel);
            var symbol2 = node2?.GetDeclaredOrReferencedSymbol(semanticModel);

            // Two unresolved nodes count as equal.
            if (symbol1 == null && symbol2 == null)
            {
                return true;
            }

            if (symbol1 == null)
            {
                return false;
            }

            // Only names are compared, so a local x and a field x are treated as the same. An
            // unresolved second node gives false.
            return symbol1.Name.Equals(symbol2?.Name);
        }

        private static bool IsValidArgumentTypeForAnalysis(SyntaxNode invocation, int argumentIndex, SyntaxNodeAnalysisContext context)
        {
            // Resolves the analyzed call's method symbol. A call that does not bind cannot be
            // analyzed.
            var methodSymbol = context.SemanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol;
            
            if (methodSymbol == null)
            {
                return false;
            }

            // The parameter's type must equal System.String exactly, so a params string[]
            // parameter does not qualify.
            return methodSymbol.Parameters.Length > argumentIndex
                       ? methodSymbol.Parameters[argumentIndex].Type.Equals(SystemTypes.String(context.Compilation))
                       : false;
        }

        /// <summary>Verifies whether a field is vulnerable or not.</summary>
        private bool IsNodeVulnerable(IFieldSymbol nodeSymbol, SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Const fields, fields of a type in _trustedTypes and whitelisted fields stop here.
            if (nodeSymbol.IsConst || HasValidReturnType(nodeSymbol) || IsNodeWhiteListed(nodeSymbol))
            {
                return false;
            }

            // A field is left unreported only when none of its assigned parts is reported and it
            // was reassigned at least once through an escaping call of itself, as in f =
            // Escape(f).
            if (!IsAnyAssignmentVulnerable(node, context) && IsNodeSelfEscaped(node, context))
            {
                return false;
            }

            return true;
        }

        /// <summary>Verifies whether a parameter is vulnerable or not.</summary>
        private bool IsNodeVulnerable(IParameterSymbol nodeSymbol, SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Parameters have no const or whitelist check.
            if (HasValidReturnType(nodeSymbol))
            {
                return false;
            }

            // A parameter that is not of a type in _trustedTypes is reported unless it was
            // reassigned before the call to an escaped form of itself, for example s = Escape(s).
            if (!IsAnyAssignmentVulnerable(node, context) && IsNodeSelfEscaped(node, context))
            {
                return false;
            }

            return true;
        }

        /// <summary>Verifies whether a method return value is vulnerable or not.</summary>
        private bool IsNodeVulnerable(IMethodSymbol nodeSymbol)
        {
            // The assignment tracing used for the other symbol kinds does not apply to methods. A
            // method is left unreported when its return type is in _trustedTypes, when it matches
            // an escaping entry itself or when it is whitelisted.
            if (HasValidReturnType(nodeSymbol) || IsNodeValidSecuritySignature(nodeSymbol) || IsNodeWhiteListed(nodeSymbol))
            {
                return false;
            }

            return true;
        }

        /// <summary>Verifies whether a property is vulnerable or not.</summary>
        private bool IsNodeVulnerable(IPropertySymbol nodeSymbol, SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Same checks as for fields, except the const check.
            if (HasValidReturnType(nodeSymbol) || IsNodeWhiteListed(nodeSymbol))
            {
                return false;
            }

            if (!IsAnyAssignmentVulnerable(node, context) && IsNodeSelfEscaped(node, context))
            {
                return false;
            }

            return true;
        }

        /// <summary>Verifies whether a variable is vulnerable or not.</summary>
        private bool IsNodeVulnerable(ILocalSymbol nodeSymbol, SyntaxNode node, SyntaxNodeAnalysisContext context)
        {
            // Const locals and locals of a type in _trustedTypes stop here.
            if (nodeSymbol.IsConst || HasValidReturnType(nodeSymbol))
            {
                return false;
            }

            // Unlike fields, parameters and properties, a local needs no escaping reassignment.
            // For var s = a + b; the local s is reported only if a or b is reported, or if a later
            // assignment before the call brings in a reported part.
            if (!IsAnyAssignmentVulnerable(node, context))
            {
                return false;
            }

            return true;
        }
    }
}
