/*
 * Supplies the analyzer assembly paths to load. The result is a set holding the single file
 * CodeAnalysis/Aras.Analyzers.dll under the directory the server environment maps "bin" to, and it
 * is recomputed on every call.
 */
using System.Collections.Generic;
using System.IO;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class RoslynCompilerAnalyzersProviderOptions
  {
    private readonly IServerEnvironment _serverEnvironment;

    public RoslynCompilerAnalyzersProviderOptions(IServerEnvironment serverEnvironment)
    {
      _serverEnvironment = serverEnvironment;
    }

    public IReadOnlyCollection<string> GetAnalyzers()
    {
      var binDirectory = _serverEnvironment.ServerMapPath("bin");
      return new HashSet<string>
      {
        Path.Combine(binDirectory, "CodeAnalysis", "Aras.Analyzers.dll")
      };
    }
  }
}
