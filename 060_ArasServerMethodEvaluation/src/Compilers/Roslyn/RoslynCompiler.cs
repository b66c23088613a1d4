/*
 * Emits a prepared Roslyn compilation into an in-memory DLL. In debug mode it also emits a
 * portable PDB with the source embedded, and writes both files to the payload's paths. Compile
 * runs DoCompile, which owns the streams and calls EmitAssembly, then wraps the emit diagnostics
 * and the bytes in the result. DoCompile is protected so that a subclass can emit another
 * compilation and add its own diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class RoslynCompiler : IRoslynCompiler
  {
    private readonly Compilation _compilation;
    private readonly RoslynCompilationPayload _payload;

    public RoslynCompiler(
      Compilation compilation,
      RoslynCompilationPayload payload
    )
    {
      _compilation = compilation ?? throw new ArgumentNullException(nameof(compilation));
      _payload = payload;
      _payload = payload ?? throw new ArgumentNullException(nameof(payload));
    }

    public virtual RoslynCompilationResult Compile()
    {
      var compilationResult = DoCompile(_compilation, out var dllBytes, out var pdbBytes);
      return new RoslynCompilationResult(compilationResult, compilationResult.Diagnostics, dllBytes, pdbBytes);
    }

    /// <summary>
    /// On failure both outputs stay null; on success dllBytes is set, and pdbBytes is set only in
    /// debug.
    /// </summary>
    protected EmitResult DoCompile(Compilation compilation, out byte[] dllBytes, out byte[] pdbBytes)
    {
      pdbBytes = null;
      dllBytes = null;

      using (var dllMs = new MemoryStream())
      using (var pdbMs = _payload.IsDebug ? new MemoryStream() : null)
      {
        var result = EmitAssembly(compilation, dllMs, pdbMs);

        if (result.Success)
        {
          dllBytes = dllMs.ToArray();
          if (_payload.IsDebug)
          {
            pdbBytes = pdbMs.ToArray();

            if (!Directory.Exists(_payload.AssemblyTempDirectory))
            {
              Directory.CreateDirectory(_payload.AssemblyTempDirectory);
            }

            File.WriteAllBytes(_payload.SymbolsPath, pdbBytes);
            File.WriteAllBytes(_payload.AssemblyPath, dllBytes);
          }
        }

        GC.Collect();

        return result;
      }
    }

    private EmitResult EmitAssembly(Compilation compilation, Stream dllMs, Stream pdbMs)
    {
      EmitOptions emitOptions = null;
      List<EmbeddedText> embeddedTexts = null;

      if (_payload.IsDebug)
      {
        var encoding = System.Text.Encoding.UTF8;
        var encodedSource = encoding.GetBytes(_payload.SourceCode);

        var sourceText = SourceText.From(encodedSource, encodedSource.Length, encoding, canBeEmbedded: true);

        // Outside debug, null options and no embedded texts leave Emit on its defaults.
        emitOptions = new EmitOptions(false, DebugInformationFormat.PortablePdb, _payload.SymbolsPath);
        // Embedding the UTF-8 source under SourceCodePath lets a debugger show it from the PDB
        // alone.
        embeddedTexts = new List<EmbeddedText> {
          EmbeddedText.FromSource(_payload.SourceCodePath, sourceText)
        };
      }

      return compilation.Emit(dllMs, pdbMs, options: emitOptions, embeddedTexts: embeddedTexts);
    }
  }
}
