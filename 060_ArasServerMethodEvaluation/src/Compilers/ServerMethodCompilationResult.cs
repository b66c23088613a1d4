#region Using directives

using System.Collections.Generic;
using System.Linq;

using Aras.Server.MethodEvaluation.Compilers.Roslyn;

using Microsoft.CodeAnalysis;

using ProtoBuf;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers
{
    #region Class ServerMethodCompilationResult

    /// <summary>
    ///     The result of method(info) compilation
    /// </summary>
    [ProtoContract]
    internal class ServerMethodCompilationResult
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor kept for protobuf-net, which creates the instance and then
        /// fills the members tagged with ProtoMember.
        /// </summary>
        public ServerMethodCompilationResult()
        {
        }

        /// <summary>
        /// Copies a Roslyn result into this serializable form. Each Roslyn diagnostic is wrapped in
        /// a ServerMethodCompilationDiagnostic, so only what that wrapper keeps survives
        /// serialization.
        /// </summary>
        public ServerMethodCompilationResult(RoslynCompilationResult result)
        {
            // Throws if result.Diagnostics is null, so the Roslyn result must always carry a
            // collection, even an empty one.
            Diagnostics = result.Diagnostics.Select(x => new ServerMethodCompilationDiagnostic(x)).ToList();
            AssemblyContent = result.AssemblyContent;
            AssemblyPdbContent = result.AssemblyPdbContent;
            Success = result.Success;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets if compilation was successful.
        /// </summary>
        [ProtoMember(1)]
        public bool Success { get; set; }

        /// <summary>
        ///     Gets or sets the compilation <see cref="ServerMethodCompilationDiagnostic" />.
        /// </summary>
        [ProtoMember(2)]
        public IReadOnlyCollection<ServerMethodCompilationDiagnostic> Diagnostics { get; set; }

        /// <summary>
        ///     Gets or sets the assembly content.
        /// </summary>
        [ProtoMember(3)]
        public byte[] AssemblyContent { get; set; }

        /// <summary>
        ///     Gets or sets the assembly '.pdb' content.
        /// </summary>
        [ProtoMember(4)]
        public byte[] AssemblyPdbContent { get; set; }

        #endregion
    }

    #endregion
}
