#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.CodeAnalysis;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
    #region Class RoslynCompilationBuilder

    /// <summary>
    ///     Builds the <see cref="Compilation" />
    /// </summary>
    internal abstract class RoslynCompilationBuilder
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="RoslynCompilationBuilder" /> class.
        /// </summary>
        /// <param name="compilationPayload">The <see cref="RoslynCompilationPayload" />.</param>
        protected RoslynCompilationBuilder(RoslynCompilationPayload compilationPayload)
        {
            CompilationPayload = compilationPayload;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the <see cref="RoslynCompilationPayload" />
        /// </summary>
        protected RoslynCompilationPayload CompilationPayload { get; }

        #endregion

        #region Methods

        /// <summary>
        ///     Adds language type (like 'C#') specific references.
        /// </summary>
        /// <param name="referenceCollection">The <see cref="ReferencesCollection" />.</param>
        /// <param name="referencedAssembliesPath">The referenced assemblies path</param>
        protected virtual void AddLanguageTypeSpecificReferences(
            ReferencesCollection referenceCollection,
            string referencedAssembliesPath)
        {
        }

        /// <summary>
        ///     Creates the <see cref="Compilation" />
        /// </summary>
        /// <param name="references">The <see cref="IList{T}" />.</param>
        /// <param name="optimizationLevel">The <see cref="OptimizationLevel" />.</param>
        /// <param name="diagnosticsLevel">The <see cref="ReportDiagnostic" />.</param>
        /// <param name="preprocessorSymbols">The preprocessor symbols.</param>
        /// <returns>The relevant <see cref="Compilation" /></returns>
        protected abstract Compilation CreateCompilation(
            IList<MetadataReference> references,
            OptimizationLevel optimizationLevel,
            ReportDiagnostic diagnosticsLevel,
            IList<string> preprocessorSymbols);

        /// <summary>
        ///     Builds the <see cref="Compilation" />.
        /// </summary>
        /// <returns>The relevant <see cref="Compilation" />.</returns>
        public Compilation Build()
        {
            // Resolves the reference paths to files before the options are chosen; an unreadable
            // reference fails here.
            IList<MetadataReference> compilationReferences = GetCompilationReferences();

            OptimizationLevel optimizationLevel =
                CompilationPayload.IsDebug ? OptimizationLevel.Debug : OptimizationLevel.Release;
            // With TreatWarningsAsErrors every warning that is not suppressed becomes an error and
            // fails the build.
            ReportDiagnostic diagnosticsLevel =
                CompilationPayload.TreatWarningsAsErrors ? ReportDiagnostic.Error : ReportDiagnostic.Default;
            IList<string> preprocessorSymbols = GetPreprocessorSymbols(optimizationLevel);

            return CreateCompilation(compilationReferences, optimizationLevel, diagnosticsLevel, preprocessorSymbols);
        }

        /// <summary>
        ///     Gets the preprocessor symbols used during compilation
        /// </summary>
        /// <param name="optimization">The <see cref="OptimizationLevel" />.</param>
        /// <returns>Collection with preprocessor symbols</returns>
        private IList<string> GetPreprocessorSymbols(OptimizationLevel optimization)
        {
            // The base symbols always come first. Example: a debug build gets TRACE, DEBUG,
            // NETCOREAPP, NET8_0, followed by any payload symbols.
            var symbols = new List<string>
            {
                "TRACE",
                optimization == OptimizationLevel.Debug ? "DEBUG" : "RELEASE",
                "NETCOREAPP",
                "NET8_0"
            };

            // A null or empty Symbols collection adds nothing.
            if (CompilationPayload.Symbols?.Any() == true)
            {
                symbols.AddRange(CompilationPayload.Symbols);
            }

            return symbols;
        }

        /// <summary>
        ///     Gets the <see cref="MetadataReference" />.
        /// </summary>
        /// <returns>The <see cref="MetadataReference" />.</returns>
        private IList<MetadataReference> GetCompilationReferences()
        {
            ReferencesCollection allReferences =
                GetAssemblyReferences(CompilationPayload.References, CompilationPayload.ReferencedAssembliesRoot);
            // MetadataReference.CreateFromFile throws if a resolved path does not exist, so an
            // unresolved reference fails the build here.
            return allReferences.Values.Select(x => MetadataReference.CreateFromFile(x)).ToList<MetadataReference>();
        }

        /// <summary>
        ///     Processes references in method-config.xml with appropriate path to allow compilation correctly.
        /// </summary>
        /// <param name="references">method-config.xml references.</param>
        /// <param name="referencedAssembliesRoot">The referenced assemblies root.</param>
        /// <returns>A references collection.</returns>
        private ReferencesCollection GetAssemblyReferences(
            IReadOnlyCollection<string> references,
            string referencedAssembliesRoot)
        {
            var relativeReferences = new ReferencesCollection();
            string referencesDirectory = Path.Combine(referencedAssembliesRoot, "refs");

            foreach (string reference in references)
            {
                string path = reference;
                // Lookup order: an existing rooted path is used as is; otherwise the root folder
                // is tried, then the "refs" subfolder. The "refs" path is kept even if that file
                // is also missing.
                if (!Path.IsPathRooted(path) || !File.Exists(path))
                {
                    path = Path.Combine(referencedAssembliesRoot, reference);
                    if (!File.Exists(path))
                    {
                        path = Path.Combine(referencesDirectory, reference);
                    }
                }

                // References are keyed by file name and the first entry wins, so explicit
                // references override later default ones of the same name.
                relativeReferences.Add(path);
            }

            AddLanguageTypeSpecificReferences(relativeReferences, referencesDirectory);

            // Every file in "refs" is added last and only fills names not already present.
            // Directory.GetFiles throws if the folder does not exist.
            foreach (string filePath in Directory.GetFiles(referencesDirectory))
            {
                relativeReferences.Add(filePath);
            }

            return relativeReferences;
        }

        #endregion

        #region Nested Type: ReferencesCollection

        /// <summary>
        ///     Represents the dictionary with references file path
        /// </summary>
        protected internal class ReferencesCollection : Dictionary<string, string>
        {
            #region Methods

            /// <summary>
            ///     Adds the reference to collection.
            /// </summary>
            /// <param name="path">The reference path.</param>
            public void Add(string path)
            {
                // Keyed by file name only; TryAdd makes later duplicates silent no-ops, with no
                // error.
                string key = Path.GetFileName(path);
                TryAdd(key, path);
            }

            #endregion
        }

        #endregion
    }

    #endregion
}
