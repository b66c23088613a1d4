#region Using directives

using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
    #region Class RoslynCompilationResult

    /// <summary>
    ///     Represents the assembly compilation result
    /// </summary>
    internal class RoslynCompilationResult
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="RoslynCompilationResult" /> class.
        /// </summary>
        /// <param name="emitResult">The <see cref="EmitResult" />.</param>
        /// <param name="diagnostics">The <see cref="Diagnostics" />.</param>
        /// <param name="assemblyContent">Content of the assembly.</param>
        /// <param name="assemblyPdbContent">Content of the assembly pdb file.</param>
        public RoslynCompilationResult(
            EmitResult emitResult,
            IReadOnlyCollection<Diagnostic> diagnostics,
            byte[] assemblyContent = null,
            byte[] assemblyPdbContent = null)
            : this(emitResult.Success, diagnostics, assemblyContent, assemblyPdbContent)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RoslynCompilationResult" /> class.
        /// </summary>
        /// <param name="success">Whether assembly was built successfully.</param>
        /// <param name="diagnostics">Assembly build diagnostics.</param>
        /// <param name="assemblyContent">The builded assembly file content.</param>
        /// <param name="assemblyPdbContent">The builded assembly pdb file content.</param>
        internal RoslynCompilationResult(
            bool success,
            IReadOnlyCollection<Diagnostic> diagnostics,
            byte[] assemblyContent = null,
            byte[] assemblyPdbContent = null)
        {
            // Success is stored independently of the contents, so callers should check Success
            // before reading AssemblyContent, which may be null.
            Diagnostics = diagnostics;
            AssemblyContent = assemblyContent;
            AssemblyPdbContent = assemblyPdbContent;
            Success = success;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets if assembly was built successfully.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        ///     Gets or sets assembly build diagnostics.
        /// </summary>
        public IReadOnlyCollection<Diagnostic> Diagnostics { get; set; }

        /// <summary>
        ///     Gets or sets the builded assembly file content.
        /// </summary>
        public byte[] AssemblyContent { get; set; }

        /// <summary>
        ///     Gets or sets the builded assembly pdb file content.
        /// </summary>
        public byte[] AssemblyPdbContent { get; set; }

        #endregion
    }

    #endregion
}
