/*
 * Creates the compiler for a payload. It picks a C# or Visual Basic compilation builder by the
 * payload's language string and builds the compilation. When the provider has analyzers for that
 * language, it wraps the compilation with them so their diagnostics are reported too.
 */
using System;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class RoslynCompilerFactory : IRoslynCompilerFactory
  {
    private readonly IRoslynCompilerAnalyzersProvider _analyzersProvider;

    public RoslynCompilerFactory(IRoslynCompilerAnalyzersProvider analyzersProvider)
    {
      _analyzersProvider = analyzersProvider;
    }

    public IRoslynCompiler Create(RoslynCompilationPayload payload)
    {
      RoslynCompilationBuilder compilationBuilder;

      switch (payload.Language)
      {
        case "C#":
          compilationBuilder = new CSharpRoslynCompilationBuilder(payload);
          break;
        case "Visual Basic":
          compilationBuilder = new VisualBasicRoslynCompilationBuilder(payload);
          break;
        default:
          // Any other language string throws, including a different spelling or case such as "c#".
          throw new ArgumentOutOfRangeException(nameof(payload.Language));
      }

      var compilation = compilationBuilder.Build();
      var analyzers = _analyzersProvider.GetAnalyzers(payload.Language);
      // With no analyzers the plain RoslynCompiler is used, so no analyzer pass runs.
      if (!analyzers.IsEmpty)
      {
        return new RoslynWithAnalyzersCompiler(compilation.WithAnalyzers(analyzers), payload);
      }
      return new RoslynCompiler(compilation, payload);
    }
  }
}
