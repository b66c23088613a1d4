/*
 * Reports warning IA1002 when a call to Permissions.GrantIdentity is given, as its first argument,
 * an Identity fetched by GetById with a fixed id literal or by GetByName("Super User"). The
 * analyzer does nothing for a compilation that lacks the Permissions type. Otherwise it watches
 * every invocation, keeps only GrantIdentity calls on that type, and traces the first argument.
 * The argument can be a direct call, or a local or field whose declaration initializer is such a
 * call. The IsRuleViolated overloads share the work: the local and field forms find a declarator
 * and pass its initializer to the invocation form, which checks the method and its literal
 * argument.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Operations;

namespace Aras.Analyzers
{
	[DiagnosticAnalyzer(LanguageNames.CSharp)]
	public sealed class DoNotUseSuperUserAsPrivilegeEscalation : DiagnosticAnalyzer
	{
		private static readonly LocalizableString DoNotUseSuperUserAsPrivilegeEscalationTitle = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.DoNotUseSuperUserAsPrivilegeEscalationTitle), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		private static readonly LocalizableString DoNotUseSuperUserAsPrivilegeEscalationMessage = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.DoNotUseSuperUserAsPrivilegeEscalationMessage), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		private static readonly LocalizableString DoNotUseSuperUserAsPrivilegeEscalationDescription = new LocalizableResourceString(
			nameof(ArasAnalyzersResources.DoNotUseSuperUserAsPrivilegeEscalationDescription), ArasAnalyzersResources.ResourceManager, typeof(ArasAnalyzersResources));
		/// <summary>
		/// The id, category and severity here are what users see and can suppress by; the
		/// description is also passed as the message argument at report time.
		/// </summary>
		private static readonly DiagnosticDescriptor DiagnosticDescriptor = new DiagnosticDescriptor("IA1002", DoNotUseSuperUserAsPrivilegeEscalationTitle, DoNotUseSuperUserAsPrivilegeEscalationMessage, "Aras.Security", DiagnosticSeverity.Warning, isEnabledByDefault: true, description: DoNotUseSuperUserAsPrivilegeEscalationDescription);

		public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } = ImmutableArray.Create(DiagnosticDescriptor);

		public override void Initialize(AnalysisContext context)
		{
			// Callbacks may run in parallel; they only read the captured permissionsType and
			// compilation, so no shared state is written.
			context?.EnableConcurrentExecution();
			context?.RegisterCompilationStartAction(
				(CompilationStartAnalysisContext compilationContext) =>
				{
					// Resolved once per compilation; when absent, no operation action is
					// registered at all.
					INamedTypeSymbol permissionsType = compilationContext.Compilation.GetTypeByMetadataName("Aras.Server.Security.Permissions");
					if (permissionsType == null)
					{
						//The code does not use Innovator.
						return;
					}

					compilationContext.RegisterOperationAction(
						(OperationAnalysisContext operationContext) =>
						{
							var invocation = (IInvocationOperation) operationContext.Operation;
							IMethodSymbol method = invocation.TargetMethod;

							// Matching is by name and containing type only, so every GrantIdentity
							// overload on Permissions is checked.
							if (!method.Name.Equals("GrantIdentity") || !method.ContainingType.Equals(permissionsType))
							{
								return;
							}

							ImmutableArray<IArgumentOperation> arguments = invocation.Arguments;
							if (arguments.Length <= 0)
							{
								return;
							}

							bool isRuleViolated = false;
							SemanticModel semanticModel = invocation.SemanticModel;
							// Identity type that GetById/GetByName must be declared on for the
							// call to count.
							INamedTypeSymbol superUser = compilationContext.Compilation.GetTypeByMetadataName("Aras.Server.Security.Identity");

							// Only the first argument is traced, e.g.
							// GrantIdentity(Identity.GetByName("Super User")) takes the Invocation
							// branch.
							IOperation configId = arguments[0].Value;
							switch (configId.Kind)
							{
								case OperationKind.Invocation:
									isRuleViolated = IsRuleViolated((IInvocationOperation) configId, superUser);
									break;
								// A local is followed back to its declaration initializer; later
								// reassignments are not seen.
								case OperationKind.LocalReference:
									isRuleViolated = IsRuleViolated((ILocalReferenceOperation) configId, superUser, semanticModel);
									break;

								case OperationKind.FieldReference:
									isRuleViolated = IsRuleViolated((IFieldReferenceOperation) configId, superUser, semanticModel);
									break;
								// Values from parameters, array elements or any other operation
								// cannot be traced statically, so no diagnostic is raised.
								case OperationKind.ArrayElementReference:
								case OperationKind.ParameterReference:
								default:
									return; //These operation types can't be tested.
							}

							if(isRuleViolated)
							{
								// The location spans the whole GrantIdentity call, not just its
								// argument.
								operationContext.ReportDiagnostic(Diagnostic.Create(DiagnosticDescriptor, invocation.Syntax.GetLocation(), DiagnosticDescriptor.Description));
							}
						}, OperationKind.Invocation);
				});

		}

		/// <summary>
		/// True only when the call is on candidateType and its first argument is a literal: GetById
		/// must match the fixed id and GetByName must match "Super User", both ignoring case. A
		/// const or variable argument is not Literal kind and is not flagged.
		/// </summary>
		private bool IsRuleViolated(IInvocationOperation operation, INamedTypeSymbol candidateType)
		{
			bool isRuleViolated = false;

			IMethodSymbol method = operation.TargetMethod;
			if (method.ContainingType.Equals(candidateType))
			{
				ImmutableArray<IArgumentOperation> arguments = operation.Arguments;
				if (arguments.Length > 0)
				{
					IOperation intArg = arguments[0].Value;
					if (intArg.Kind == OperationKind.Literal)
					{
						isRuleViolated = ((method.Name.Equals("GetById") && intArg.ConstantValue.ToString().Equals("6B14D33C4A7D41C188CCF2BC15BD01A3", StringComparison.OrdinalIgnoreCase))
										 || (method.Name.Equals("GetByName") && intArg.ConstantValue.ToString().Equals("Super User", StringComparison.OrdinalIgnoreCase)));
					}
				}
			}

			return isRuleViolated;
		}

		/// <summary>
		/// Checks the declarator for declaringSyntax: with `var id = Identity.GetByName("Super
		/// User");` the initializer is that invocation and is checked; a declarator with no
		/// initializer, or one initialized by anything but a call, yields false.
		/// </summary>
		private bool IsRuleViolated(SyntaxNode declaringSyntax, INamedTypeSymbol candidateType, SemanticModel semanticModel)
		{
			var declaration = semanticModel.GetOperation(declaringSyntax) as IVariableDeclaratorOperation;
			IOperation assignmentValue = declaration?.Initializer?.Value;
			return assignmentValue != null && assignmentValue.Kind == OperationKind.Invocation && IsRuleViolated((IInvocationOperation) assignmentValue, candidateType);
		}

		private bool IsRuleViolated(ILocalReferenceOperation localRefOperation, INamedTypeSymbol candidateType, SemanticModel semanticModel)
		{
			// Last() assumes at least one declaring reference, which holds for locals declared in
			// source.
			SyntaxNode declaringSyntax = localRefOperation.Local.DeclaringSyntaxReferences.Last().GetSyntax();
			return IsRuleViolated(declaringSyntax, candidateType, semanticModel);
		}

		/// <summary>
		/// As with locals, only the field's own initializer counts; values assigned to the field
		/// elsewhere are ignored.
		/// </summary>
		private bool IsRuleViolated(IFieldReferenceOperation fieldRefOperation, INamedTypeSymbol candidateType, SemanticModel semanticModel)
		{
			// Looking the field's declarator up through this semantic model needs it to lie in the
			// same syntax tree as the call; a field declared elsewhere is skipped.
			SyntaxReference reference = fieldRefOperation.Field.DeclaringSyntaxReferences.LastOrDefault();
			if (reference == null || reference.SyntaxTree != semanticModel.SyntaxTree)
			{
				return false;
			}

			SyntaxNode declaringSyntax = reference.GetSyntax();
			return IsRuleViolated(declaringSyntax, candidateType, semanticModel);
		}
	}
}
