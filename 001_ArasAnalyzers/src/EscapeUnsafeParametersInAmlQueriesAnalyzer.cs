/*
 * Reports warning IA1000 for AML-processing calls whose query argument may carry unescaped input,
 * but only in compilations that contain the Innovator Item type. For every invocation expression
 * inside a code block it builds four lists. These are the value types the validator treats as
 * safe, the escaping method SecurityElement.Escape, the calls allowed within a query, and the AML
 * methods plus which argument of each to examine. It passes those lists with the descriptor to
 * VariableValidator, which does the analysis of the node.
 */
using System;
using System.Collections.Immutable;
using Aras.Analyzers.Helpers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Analyzers
{
	[DiagnosticAnalyzer(LanguageNames.CSharp)]
	public sealed class EscapeUnsafeParametersInAmlQueriesAnalyzer : DiagnosticAnalyzer
	{
		private static readonly LocalizableString EscapeUnsafeParametersInAmlQueriesTitle = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.EscapeUnsafeParametersInAmlQueriesTitle), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		private static readonly LocalizableString EscapeUnsafeParametersInAmlQueriesMessage = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.EscapeUnsafeParametersInAmlQueriesMessage), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		private static readonly LocalizableString EscapeUnsafeParametersInAmlQueriesDescription = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.EscapeUnsafeParametersInAmlQueriesDescription), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		/// <summary>
		/// IA1000 shares the Aras.Security category with the SQL and Super User rules.
		/// </summary>
		private static readonly DiagnosticDescriptor DiagnosticDescriptor = new DiagnosticDescriptor("IA1000", EscapeUnsafeParametersInAmlQueriesTitle, EscapeUnsafeParametersInAmlQueriesMessage, "Aras.Security", DiagnosticSeverity.Warning, isEnabledByDefault: true, description: EscapeUnsafeParametersInAmlQueriesDescription);

		public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } = ImmutableArray.Create(DiagnosticDescriptor);

		public override void Initialize(AnalysisContext context)
		{
			context?.EnableConcurrentExecution();
			context?.RegisterCompilationStartAction(
				(CompilationStartAnalysisContext compilationContext) =>
				{
					// Gated on the Item type; the Innovator type used below is not checked here,
					// so its lookups may still come back null.
					if (InnovatorTypes.Item(compilationContext.Compilation) == null)
					{
						return;
					}

					//Register syntax node actions to detect AML query-processing methods with possibly unsafe parameters
					compilationContext.RegisterCodeBlockStartAction<SyntaxKind>(
						(CodeBlockStartAnalysisContext<SyntaxKind> codeBlockContext) =>
						{
							codeBlockContext.RegisterSyntaxNodeAction(
								(SyntaxNodeAnalysisContext syntaxNodeAnalysisContext) =>
								{
									Compilation compilation = syntaxNodeAnalysisContext.Compilation;
									// Numeric, Boolean, CultureInfo, Environment and DateTime
									// types form the safe-type set handed to the validator.
									INamedTypeSymbol[] safeExpressionTypes = {SystemTypes.Boolean(compilation), SystemTypes.Byte(compilation), SystemTypes.SByte(compilation), SystemTypes.Decimal(compilation),
										SystemTypes.Double(compilation), SystemTypes.Float(compilation),
										SystemTypes.Short(compilation), SystemTypes.UShort(compilation), SystemTypes.Int(compilation), SystemTypes.UInt(compilation),
										SystemTypes.Long(compilation), SystemTypes.ULong(compilation),
										SystemTypes.CultureInfo(compilation), SystemTypes.Environment(compilation), SystemTypes.DateTime(compilation)};
									var escapingMethods = new[] {new KnownSignature(compilation.GetTypeByMetadataName("System.Security.SecurityElement"), "Escape")};
									// applyAML and loadAML have their first argument examined;
									// applyMethod uses index 1, so its second argument is the one
									// examined.
									var safeMethods = new[]
														{
															new AnalyzableMethod(InnovatorTypes.Innovator(compilation), "applyAML"),
															new AnalyzableMethod(InnovatorTypes.Item(compilation), "loadAML"),
															new AnalyzableMethod(InnovatorTypes.Innovator(compilation), "applyMethod", 1)
														};
									// Members whose use within a query expression is allowed:
									// string.Format, string.Empty, FormattableString.Invariant and
									// Innovator.GetNewID.
									var allowedMethodInvocations = new[]
																	{
																		new KnownSignature(SystemTypes.String(compilation), "Format"),
																		new KnownSignature(SystemTypes.String(compilation), "Empty"),
																		new KnownSignature(SystemTypes.FormattableString(compilation), "Invariant"),
																		new KnownSignature(InnovatorTypes.Innovator(compilation), "GetNewID")
																	};
									// The whole rule set is rebuilt for each invocation,
									// because the type symbols belong to that node's
									// compilation.
									var queryExpressionValidator = new VariableValidator(safeExpressionTypes, escapingMethods, allowedMethodInvocations, safeMethods, DiagnosticDescriptor);
									// The validator is built anew for this node and discarded
									// afterwards, so no state carries between invocations.
									queryExpressionValidator.AnalyzeNode(syntaxNodeAnalysisContext);
								},
								SyntaxKind.InvocationExpression);
						});
				});
		}
	}
}
