/*
 * Reports a warning wherever the result of a call to the apply method on Aras.IOM.Item is
 * discarded. Initialize registers a per-code-block action that runs on every invocation. The
 * action checks that the compilation has that type and that the call binds to a method named apply
 * declared on it, then walks the call's syntax ancestors for any context that consumes a value. If
 * no such context is found, the diagnostic is reported at the call. The only shared state is the
 * static, read-only descriptor and its localized strings.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Analyzers
{
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    public sealed class UseResultOfItemApplyMethodAnalyzer : DiagnosticAnalyzer
    {
        /// <summary>
        /// The title, message and description are looked up from the resource class by name when
        /// shown, so the texts live in resources rather than here.
        /// </summary>
        private static readonly LocalizableString UseResultOfItemApplyMethodTitle = new LocalizableResourceString(nameof(ArasAnalyzersResources.UseResultOfItemApplyMethodTitle),
                                                                                                                  ArasAnalyzersResources.ResourceManager,
                                                                                                                  typeof(ArasAnalyzersResources));
        private static readonly LocalizableString UseResultOfItemApplyMethodMessage = new LocalizableResourceString(nameof(ArasAnalyzersResources.UseResultOfItemApplyMethodMessage),
                                                                                                                    ArasAnalyzersResources.ResourceManager,
                                                                                                                    typeof(ArasAnalyzersResources));
        private static readonly LocalizableString UseResultOfItemApplyMethodDescription = new LocalizableResourceString(nameof(ArasAnalyzersResources.UseResultOfItemApplyMethodDescription),
                                                                                                                        ArasAnalyzersResources.ResourceManager,
                                                                                                                        typeof(ArasAnalyzersResources));


        /// <summary>
        /// Rule IA1100 in the Aras.Design category is a warning that is on by default, with an
        /// empty help link and no custom tags.
        /// </summary>
        private static readonly DiagnosticDescriptor UseResultOfItemApplyDiagnosticDescriptor = new DiagnosticDescriptor("IA1100",
                                                                                                                          UseResultOfItemApplyMethodTitle,
                                                                                                                          UseResultOfItemApplyMethodMessage,
                                                                                                                          "Aras.Design",
                                                                                                                          DiagnosticSeverity.Warning,
                                                                                                                          isEnabledByDefault: true,
                                                                                                                          description: UseResultOfItemApplyMethodDescription,
                                                                                                                          helpLinkUri: string.Empty,
                                                                                                                          customTags: Array.Empty<string>());

        /// <summary>
        /// The nested action is attached inside each code block, so it fires once for each
        /// invocation found in that block.
        /// </summary>
        public override void Initialize(AnalysisContext context)
        {
            context.RegisterCodeBlockStartAction<SyntaxKind>((codeBlockStartContext) =>
            {
                codeBlockStartContext.RegisterSyntaxNodeAction(syntaxNodeAnalysisContext =>
                {
                    // This lookup runs for each invocation; a compilation that does not reference
                    // Aras.IOM.Item yields null, and nothing is reported.
                    var itemType = syntaxNodeAnalysisContext.Compilation.GetTypeByMetadataName("Aras.IOM.Item");
                    if (itemType is null)
                    {
                        return;
                    }

                    // The cast holds because the action below is registered only for
                    // InvocationExpression nodes.
                    var invocation = (InvocationExpressionSyntax)syntaxNodeAnalysisContext.Node;
                    // Symbol is null when the call does not bind to a single method, for example
                    // on a compile error or an ambiguous overload, and such calls are skipped.
                    var expressionSymbol = syntaxNodeAnalysisContext.SemanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol;

                    // The name test is case-sensitive, so a method named Apply does not match.
                    if (expressionSymbol is null || !expressionSymbol.Name.Equals("apply"))
                        return;

                    // Equals compares against Item itself, so only an apply declared directly on
                    // Item passes; one declared on a derived type has a different containing type
                    // and is skipped.
                    if (!(expressionSymbol.ContainingType?.Equals(itemType) ?? false))
                        return;

                    // Any enclosing return, yield return, expression body of a member that
                    // returns a value, foreach source,
                    // initializer, array or object creation, outer call or assignment counts as
                    // using the result, at any depth. So a call nested
                    // anywhere inside another invocation, even as the receiver of a chained call
                    // or inside a lambda body passed as an argument, is never reported.
                    if (invocation.Ancestors().Any(ancestor => ancestor.IsKind(SyntaxKind.ReturnStatement)
                                                            || ancestor.IsKind(SyntaxKind.YieldReturnStatement)
                                                            || (ancestor.IsKind(SyntaxKind.ArrowExpressionClause) && !(syntaxNodeAnalysisContext.SemanticModel.GetDeclaredSymbol(ancestor.Parent) is IMethodSymbol member && member.ReturnsVoid))
                                                            || (ancestor is ForEachStatementSyntax forEach && forEach.Expression.Span.Contains(invocation.Span))
                                                            || ancestor.IsKind(SyntaxKind.EqualsValueClause)
                                                            || ancestor.IsKind(SyntaxKind.ArrayInitializerExpression)
                                                            || ancestor.IsKind(SyntaxKind.ObjectCreationExpression)
                                                            || ancestor.IsKind(SyntaxKind.InvocationExpression)
                                                            || IsAssignmentExpression(ancestor)))
                        return;

                    // Reached for a plain statement such as item.apply(); whose ancestors are only
                    // the expression statement, the block and the member, none of which is in the
                    // list above. By contrast, var r = item.apply(); stops at the
                    // EqualsValueClause and is not reported.
                    syntaxNodeAnalysisContext.ReportDiagnostic(Diagnostic.Create(UseResultOfItemApplyDiagnosticDescriptor, invocation.GetLocation()));
                }, SyntaxKind.InvocationExpression);
            });
        }

        /// <summary>
        /// Matches the simple assignment and ten compound assignments, eleven kinds in all. An
        /// apply call anywhere under one of them, on either side, counts as used.
        /// </summary>
        internal static bool IsAssignmentExpression(SyntaxNode node)
        {
            var kind = node.Kind();
            return kind == SyntaxKind.AddAssignmentExpression
                || kind == SyntaxKind.AndAssignmentExpression
                || kind == SyntaxKind.DivideAssignmentExpression
                || kind == SyntaxKind.ExclusiveOrAssignmentExpression
                || kind == SyntaxKind.LeftShiftAssignmentExpression
                || kind == SyntaxKind.ModuloAssignmentExpression
                || kind == SyntaxKind.MultiplyAssignmentExpression
                || kind == SyntaxKind.OrAssignmentExpression
                || kind == SyntaxKind.RightShiftAssignmentExpression
                || kind == SyntaxKind.SimpleAssignmentExpression
                || kind == SyntaxKind.SubtractAssignmentExpression;
        }

        /// <summary>
        /// Created once from the same descriptor that is reported above; Roslyn only accepts
        /// reported diagnostics whose descriptor is listed here.
        /// </summary>
        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } = ImmutableArray.Create(UseResultOfItemApplyDiagnosticDescriptor);
    }
}
