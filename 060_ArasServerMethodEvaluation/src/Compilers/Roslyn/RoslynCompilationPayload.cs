#region Using directives

using System.Collections.Generic;
using System.IO;

using Aras.Server.Core.MethodInvocation;
using Aras.Server.MethodEvaluation.MethodTypes;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
    #region Class RoslynCompilationPayload

    /// <summary>
    ///     Represents data used during Roslyn compilation
    /// </summary>
    internal class RoslynCompilationPayload
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="RoslynCompilationPayload" /> class.
        /// </summary>
        /// <param name="language">The assembly source code language.</param>
        /// <param name="assemblyName">The assembly name.</param>
        /// <param name="assemblyTempDirectory">The assembly temp directory.</param>
        /// <param name="sourceCode">The source code.</param>
        /// <param name="referencedAssembliesRoot">The referenced assemblies root.</param>
        /// <param name="treatWarningsAsErrors">Treat warnings as error.</param>
        /// <param name="isDebug">Marks the assembly to be compiled in debug mode.</param>
        public RoslynCompilationPayload(
            string language,
            string assemblyName,
            string assemblyTempDirectory,
            string sourceCode,
            string referencedAssembliesRoot,
            bool treatWarningsAsErrors,
            bool isDebug = false)
        {
            // References and Symbols are not set here; the builder assigns them after
            // construction.
            Language = language;
            AssemblyName = assemblyName;
            AssemblyTempDirectory = assemblyTempDirectory;
            SourceCode = sourceCode;
            ReferencedAssembliesRoot = referencedAssembliesRoot;
            TreatWarningsAsErrors = treatWarningsAsErrors;
            IsDebug = isDebug;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the assembly source code language (like C#).
        /// </summary>
        public string Language { get; }

        /// <summary>
        ///     Gets a value, indicating whether the assembly should be compiled in debug mode.
        /// </summary>
        public bool IsDebug { get; }

        /// <summary>
        ///     Gets a value, indicating whether compilation warnings should be treaten as compilation errors.
        /// </summary>
        public bool TreatWarningsAsErrors { get; }

        /// <summary>
        ///     Gets the assembly name.
        /// </summary>
        public string AssemblyName { get; }

        /// <summary>
        ///     Gets the assembly temporary directory.
        /// </summary>
        public string AssemblyTempDirectory { get; }

        /// <summary>
        ///     Gets the assembly source code.
        /// </summary>
        public string SourceCode { get; }

        /// <summary>
        ///     Gets the referenced assemblies root directory.
        /// </summary>
        public string ReferencedAssembliesRoot { get; }

        /// <summary>
        ///     Gets the source code path.
        /// </summary>
        public string SourceCodePath => Path.Combine(AssemblyTempDirectory, AssemblyName + ".cs");

        /// <summary>
        ///     Gets the assembly path.
        /// </summary>
        public string AssemblyPath => Path.Combine(AssemblyTempDirectory, AssemblyName + ".dll");

        /// <summary>
        ///     Gets the symbols path.
        /// </summary>
        public string SymbolsPath => Path.Combine(AssemblyTempDirectory, AssemblyName + ".pdb");

        /// <summary>
        ///     Gets or sets the referenced assemblies names.
        /// </summary>
        public IReadOnlyCollection<string> References { get; set; }

        /// <summary>
        ///     Gets or sets the predefined preprocessor symbols.
        /// </summary>
        public IReadOnlyCollection<string> Symbols { get; set; }

        #endregion
    }

    #endregion
}
