/*
 * Turns the payload's C# source into a Roslyn compilation for a single library assembly. The base
 * class Build method resolves the metadata references, picks the optimization and general
 * diagnostic levels and the preprocessor symbols, then calls CreateCompilation here, which parses
 * the source once and wraps that one syntax tree with those settings.
 */
#region Using directives

using System.Collections.Generic;
using System.Text;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

// ReSharper disable RedundantArgumentDefaultValue

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
    #region Class CSharpRoslynCompilationBuilder

    /// <summary>
    ///     Builds the <see cref="Microsoft.CodeAnalysis.Compilation" /> for '.cs' files
    /// </summary>
    internal class CSharpRoslynCompilationBuilder : RoslynCompilationBuilder
    {
        #region Static readonly fields

        /// <summary>
        /// Per-diagnostic overrides passed as the specific diagnostic options; Roslyn applies them
        /// over the general level, so these four IDs stay suppressed even when warnings are treated
        /// as errors.
        /// </summary>
        private static readonly Dictionary<string, ReportDiagnostic> CSharpDiagnostics =
            new Dictionary<string, ReportDiagnostic>
            {
                { "CS1659", ReportDiagnostic.Suppress },
                { "CS1699", ReportDiagnostic.Suppress },
                { "CS1701", ReportDiagnostic.Suppress },
                { "CS1702", ReportDiagnostic.Suppress }
            };

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="CSharpRoslynCompilationBuilder" /> class.
        /// </summary>
        /// <param name="compilationPayload">The <see cref="RoslynCompilationPayload" />.</param>
        public CSharpRoslynCompilationBuilder(RoslynCompilationPayload compilationPayload)
            : base(compilationPayload)
        {
        }

        #endregion

        #region Methods

        protected override Compilation CreateCompilation(
            IList<MetadataReference> references,
            OptimizationLevel optimizationLevel,
            ReportDiagnostic diagnosticsLevel,
            IList<string> preprocessorSymbols)
        {
            // Positional arguments: no reporting of suppressed diagnostics, unchecked arithmetic,
            // unsafe code not allowed, warning level 4, concurrent build on and non-deterministic
            // output; the remaining nulls and defaults keep Roslyn's own resolvers, key and
            // platform settings.
            var compilationOptions = new CSharpCompilationOptions(
                OutputKind.DynamicallyLinkedLibrary,
                false,
                null,
                null,
                null,
                null,
                optimizationLevel,
                false,
                false,
                null,
                null,
                default,
                default,
                default,
                diagnosticsLevel,
                4,
                CSharpDiagnostics,
                true,
                false,
                null,
                null,
                null,
                null,
                null);

            var parseOptions = new CSharpParseOptions(
                LanguageVersion.Latest,
                DocumentationMode.Parse,
                SourceCodeKind.Regular,
                preprocessorSymbols);

            // Parses from the in-memory source string; the path only labels diagnostics and debug
            // info with the temp '.cs' name and is not read here.
            SyntaxTree tree = CSharpSyntaxTree.ParseText(
                CompilationPayload.SourceCode,
                parseOptions,
                CompilationPayload.SourceCodePath,
                Encoding.UTF8);

            return CSharpCompilation.Create(CompilationPayload.AssemblyName, new[] { tree }, references, compilationOptions);
        }

        #endregion
    }

    #endregion
}
