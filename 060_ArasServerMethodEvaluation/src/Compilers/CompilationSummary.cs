using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace Aras.Server.MethodEvaluation.Compilers
{
    /// <summary>
    /// The outcome of compiling one method: the compiled type, or the errors and warnings with their
    /// line numbers counted in the method's own code (the template lines before it taken off).
    /// </summary>
    internal class CompilationSummary
    {
        public static CompilationSummary Empty => new CompilationSummary(new ServerMethodCompilationResult { Diagnostics = Array.Empty<ServerMethodCompilationDiagnostic>() }, null, null, 0);

        public CompilationSummary(ServerMethodCompilationResult result, Assembly assembly, string typeName, int methodOffset)
        {
            Successful = result.Success;
            Type = assembly?.GetType(typeName, true);
            Errors = Describe(result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error), methodOffset);
            Warnings = Describe(result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Warning), methodOffset);
        }

        public bool Successful { get; }

        public Type Type { get; }

        public IReadOnlyCollection<string> Errors { get; }

        public IReadOnlyCollection<string> Warnings { get; }

        public bool IsCached { get; set; }

        private static IReadOnlyCollection<string> Describe(IEnumerable<ServerMethodCompilationDiagnostic> diagnostics, int methodOffset)
            => diagnostics.Select(d => $"Line {d.LineNumber - methodOffset + 1}: {d.Id}: {d.Message}").ToList();
    }
}
