/*
 * Builds a Visual Basic compilation for the payload's source: one syntax tree parsed with the
 * latest language version, compiled into a DLL with the given optimization and diagnostic levels.
 * It plugs into RoslynCompilationBuilder by adding the Microsoft.VisualBasic.dll reference and by
 * creating the compilation itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class VisualBasicRoslynCompilationBuilder : RoslynCompilationBuilder
  {
    public VisualBasicRoslynCompilationBuilder(RoslynCompilationPayload compilationPayload) : base(compilationPayload)
    {
    }

    /// <summary>
    /// Per-id overrides passed as specificDiagnosticOptions; the listed id is suppressed whatever
    /// the general level is.
    /// </summary>
    private static readonly Dictionary<string, ReportDiagnostic> VisualBasicDiagnostics = new Dictionary<string, ReportDiagnostic>
    {
      { "CS41008", ReportDiagnostic.Suppress }
    };

    protected override void AddLanguageTypeSpecificReferences(ReferencesCollection referenceCollection, string referencedAssembliesPath)
    {
      referenceCollection.Add(Path.Combine(referencedAssembliesPath, "Microsoft.VisualBasic.dll"));
    }

    protected override Compilation CreateCompilation(IList<MetadataReference> references, OptimizationLevel optimizationLevel, ReportDiagnostic diagnosticsLevel, IList<string> preprocessorSymbols)
    {
      var compilationOptions = new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, scriptClassName: "Script", optimizationLevel: optimizationLevel, generalDiagnosticOption: diagnosticsLevel, specificDiagnosticOptions: VisualBasicDiagnostics);

      // Each preprocessor symbol is defined with the value 1, so "#If NAME Then" is true for every
      // supplied name.
      var parseOptions = new VisualBasicParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, SourceCodeKind.Regular, preprocessorSymbols.Select(x => new KeyValuePair<string, object>(x, 1)));
      // SourceCodePath becomes the tree's file path, the same path used for the embedded source in
      // debug PDBs.
      var syntaxTree = VisualBasicSyntaxTree.ParseText(CompilationPayload.SourceCode, parseOptions, CompilationPayload.SourceCodePath, System.Text.Encoding.UTF8);
      return VisualBasicCompilation.Create(CompilationPayload.AssemblyName, new[] { syntaxTree }, references, compilationOptions);
    }
  }
}
