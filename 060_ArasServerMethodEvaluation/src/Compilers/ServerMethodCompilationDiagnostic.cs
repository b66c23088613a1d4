/*
 * A serializable copy of a Roslyn Diagnostic. It keeps the severities, id, message and start line,
 * so compilation results can be stored or passed with protobuf-net without holding Roslyn objects.
 */
using System.Globalization;
using Microsoft.CodeAnalysis;
using ProtoBuf;

namespace Aras.Server.MethodEvaluation.Compilers
{
    [ProtoContract]
    internal class ServerMethodCompilationDiagnostic
    {
        /// <summary>
        /// protobuf-net uses this constructor to create an instance before it fills the members
        /// during deserialization.
        /// </summary>
        public ServerMethodCompilationDiagnostic() { }

        public ServerMethodCompilationDiagnostic(Diagnostic diagnostic)
        {
            DefaultSeverity = diagnostic.DefaultSeverity;
            Severity = diagnostic.Severity;
            IsWarningAsError = diagnostic.IsWarningAsError;
            Id = diagnostic.Id;
            // The invariant culture keeps the message text the same whatever the server culture
            // is.
            Message = diagnostic.GetMessage(CultureInfo.InvariantCulture);
            LineNumber = diagnostic.Location.GetLineSpan().StartLinePosition.Line;
        }

        /// <summary>
        /// The ProtoMember numbers identify the fields on the wire. Changing a number makes earlier
        /// serialized data read into the wrong member or not at all.
        /// </summary>
        [ProtoMember(1)]
        public DiagnosticSeverity DefaultSeverity { get; set; }

        [ProtoMember(2)]
        public DiagnosticSeverity Severity { get; set; }

        [ProtoMember(3)]
        public bool IsWarningAsError { get; set; }

        [ProtoMember(4)]
        public string Id { get; set; }

        [ProtoMember(5)]
        public string Message { get; set; }

        [ProtoMember(6)]
        public int LineNumber { get; set; }
    }
}
