/*
 * Loads diagnostic analyzers from the assembly paths given by the options and groups them by
 * language. The first GetAnalyzers call builds a map from "C#" and "Visual Basic" to analyzer
 * arrays. The map is static, so later calls and other instances reuse it. A language that is not
 * in the map gets an empty array.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class RoslynCompilerAnalyzersProvider : IRoslynCompilerAnalyzersProvider
  {
    private readonly RoslynCompilerAnalyzersProviderOptions _options;

    public RoslynCompilerAnalyzersProvider(RoslynCompilerAnalyzersProviderOptions options)
    {
      _options = options;
    }

    /// <summary>
    /// Shared across instances and filled once, from the options of whichever instance is used
    /// first.
    /// </summary>
    private static Dictionary<string, ImmutableArray<DiagnosticAnalyzer>> _analyzersMap;

    public ImmutableArray<DiagnosticAnalyzer> GetAnalyzers(string language)
    {
      if (_analyzersMap == null)
      {
        _analyzersMap = CreateAnalyzers();
      }

      if (!_analyzersMap.TryGetValue(language, out var analyzers))
      {
        return ImmutableArray<DiagnosticAnalyzer>.Empty;
      }

      return analyzers;
    }

    private Dictionary<string, ImmutableArray<DiagnosticAnalyzer>> CreateAnalyzers()
    {
      var csAnalyzersList = new List<DiagnosticAnalyzer>();
      var vbAnalyzersList = new List<DiagnosticAnalyzer>();

      foreach (var analyzerPath in _options.GetAnalyzers())
      {
        // A missing analyzer file is skipped instead of failing the whole load.
        if (!File.Exists(analyzerPath))
        {
          continue;
        }

        // One file can hold analyzers for both languages, so it is queried once per language name.
        var analyzerReference = new AnalyzerFileReference(Path.GetFullPath(analyzerPath), new AnalyzerAssemblyLoader());
        var csAnalyzers = analyzerReference.GetAnalyzers("C#");
        var vbAnalyzers = analyzerReference.GetAnalyzers("Visual Basic");

        if (!csAnalyzers.IsEmpty)
        {
          csAnalyzersList.AddRange(csAnalyzers);
        }
        if (!vbAnalyzers.IsEmpty)
        {
          vbAnalyzersList.AddRange(vbAnalyzers);
        }
      }

      var map = new Dictionary<string, ImmutableArray<DiagnosticAnalyzer>>();
      // Only languages with at least one analyzer get a key, which is why GetAnalyzers falls back
      // to Empty.
      if (csAnalyzersList.Any())
      {
        map["C#"] = csAnalyzersList.ToImmutableArray();
      }
      if (vbAnalyzersList.Any())
      {
        map["Visual Basic"] = vbAnalyzersList.ToImmutableArray();
      }

      return map;
    }

    private class AnalyzerAssemblyLoader : IAnalyzerAssemblyLoader
    {
      /// <summary>
      /// Dependency locations are ignored; each requested path is loaded directly with
      /// Assembly.LoadFrom.
      /// </summary>
      public void AddDependencyLocation(string fullPath)
      {
      }

      public Assembly LoadFromPath(string fullPath)
      {
        return Assembly.LoadFrom(fullPath);
      }
    }

  }
}
