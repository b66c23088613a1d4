/*
 * Reports warning IA1001 for SQL-executing calls whose query argument may carry unescaped input,
 * in compilations that contain the Innovator type. It follows the same flow as the AML analyzer:
 * per invocation expression in a code block it builds safe types, escaping methods, allowed calls
 * and target methods, then hands them to VariableValidator. The SQL rules differ in every list but
 * the allowed calls. The safe types add the Innovator database and ItemCriteria types, and
 * escaping goes through the database quoting methods instead of SecurityElement.Escape. The target
 * methods are applySQL, ExecuteSelectCommand and ExecuteSQL.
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
	public sealed class EscapeUnsafeParametersInSqlQueriesAnalyzer : DiagnosticAnalyzer
	{
		private static readonly LocalizableString EscapeUnsafeParametersInSqlQueriesTitle = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.EscapeUnsafeParametersInSqlQueriesTitle), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		private static readonly LocalizableString EscapeUnsafeParametersInSqlQueriesMessage = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.EscapeUnsafeParametersInSqlQueriesMessage), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		private static readonly LocalizableString EscapeUnsafeParametersInSqlQueriesDescription = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.EscapeUnsafeParametersInSqlQueriesDescription), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		/// <summary>
		/// IA1001 sits next to IA1000 (AML) and IA1002 in the Aras.Security category.
		/// </summary>
		private static readonly DiagnosticDescriptor DiagnosticDescriptor = new DiagnosticDescriptor("IA1001", EscapeUnsafeParametersInSqlQueriesTitle, EscapeUnsafeParametersInSqlQueriesMessage, "Aras.Security", DiagnosticSeverity.Warning, isEnabledByDefault: true, description: EscapeUnsafeParametersInSqlQueriesDescription);

		public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } = ImmutableArray.Create(DiagnosticDescriptor);

		public override void Initialize(AnalysisContext context)
		{
			context?.EnableConcurrentExecution();
			context?.RegisterCompilationStartAction(
				(CompilationStartAnalysisContext compilationContext) =>
				{
					// Gated on the Innovator type rather than Item, unlike the AML analyzer;
					// database types looked up later may still be null.
					if (InnovatorTypes.Innovator(compilationContext.Compilation) == null)
					{
						return;
					}

					//Register syntax node actions to detect SQL query-processing methods with possibly unsafe parameters
					compilationContext.RegisterCodeBlockStartAction<SyntaxKind>(
						(CodeBlockStartAnalysisContext<SyntaxKind> codeBlockContext) =>
						{
							codeBlockContext.RegisterSyntaxNodeAction(
								(SyntaxNodeAnalysisContext syntaxNodeAnalysisContext) =>
								{
									Compilation compilation = syntaxNodeAnalysisContext.Compilation;
									// Same base as the AML list, plus InnovatorDatabase,
									// IInnovatorDatabase and ItemCriteria values.
									INamedTypeSymbol[] safeExpressionTypes = {SystemTypes.Boolean(compilation), SystemTypes.Byte(compilation), SystemTypes.SByte(compilation), SystemTypes.Decimal(compilation),
										SystemTypes.Double(compilation), SystemTypes.Float(compilation),
										SystemTypes.Short(compilation), SystemTypes.UShort(compilation), SystemTypes.Int(compilation), SystemTypes.UInt(compilation),
										SystemTypes.Long(compilation), SystemTypes.ULong(compilation),
										SystemTypes.CultureInfo(compilation), SystemTypes.Environment(compilation), SystemTypes.DateTime(compilation),
										InnovatorTypes.InnovatorDatabase(compilation), InnovatorTypes.IInnovatorDatabase(compilation), InnovatorTypes.ItemCriteria(compilation)};
									// Only InnovatorDatabase lists QuoteValue; the interface lists
									// QuoteName and GetTableName only, so a QuoteValue call
									// through IInnovatorDatabase does not count as escaping.
									var escapingMethods = new[]
														  {
															  new KnownSignature(InnovatorTypes.InnovatorDatabase(compilation), "QuoteName"),
															  new KnownSignature(InnovatorTypes.InnovatorDatabase(compilation), "QuoteValue"),
															  new KnownSignature(InnovatorTypes.InnovatorDatabase(compilation), "GetTableName"),
															  new KnownSignature(InnovatorTypes.IInnovatorDatabase(compilation), "QuoteName"),
															  new KnownSignature(InnovatorTypes.IInnovatorDatabase(compilation), "GetTableName")
														  };
									// Identical to the AML analyzer's allowed list.
									var allowedMethodInvocations = new[]
																   {
																	   new KnownSignature(SystemTypes.String(compilation), "Format"),
																	   new KnownSignature(SystemTypes.String(compilation), "Empty"),
																	   new KnownSignature(SystemTypes.FormattableString(compilation), "Invariant"),
																	   new KnownSignature(InnovatorTypes.Innovator(compilation), "GetNewID")
																   };
									// Each target uses the default index 0, so the first argument,
									// the SQL text, is examined; both the class and the interface
									// forms of ExecuteSelectCommand and ExecuteSQL are listed.
									var safeMethods = new[]
													  {
														  new AnalyzableMethod(InnovatorTypes.Innovator(compilation), "applySQL"),
														  new AnalyzableMethod(InnovatorTypes.InnovatorDatabase(compilation), "ExecuteSelectCommand"),
														  new AnalyzableMethod(InnovatorTypes.IInnovatorDatabase(compilation), "ExecuteSelectCommand"),
														  new AnalyzableMethod(InnovatorTypes.InnovatorDatabase(compilation), "ExecuteSQL"),
														  new AnalyzableMethod(InnovatorTypes.IInnovatorDatabase(compilation), "ExecuteSQL")
													  };
									// Rebuilt per invocation from this node's compilation, with no
									// state kept between calls.
									var typeValidator = new VariableValidator(safeExpressionTypes, escapingMethods, allowedMethodInvocations, safeMethods, DiagnosticDescriptor);
									typeValidator.AnalyzeNode(syntaxNodeAnalysisContext);
								},
								SyntaxKind.InvocationExpression);
						});
				});
		}
	}
}
