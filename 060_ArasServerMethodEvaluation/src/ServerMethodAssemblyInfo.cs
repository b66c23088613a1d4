using System.Collections.Generic;
using Aras.Server.MethodEvaluation.MethodTypes;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// Names and code of one server method's generated assembly: filled by the info provider, then
    /// by the source code builder (references, template, source), then compiled.
    /// </summary>
    internal class ServerMethodAssemblyInfo
    {
        public string AssemblyName { get; set; }
        public string NamespaceName { get; set; }
        public string ClassName { get; set; }
        public string TypeName { get; set; }
        /// <summary>The method's name; MethodName is the name of the generated function.</summary>
        public string MethodId { get; set; }
        public string MethodName { get; set; }
        public CompilableServerMethodType MethodType { get; set; }
        public string InterfaceName { get; set; }
        public string EventDataClassName { get; set; }
        public bool HasEventSpecificData { get; set; }
        public string MethodCode { get; set; }
        public IReadOnlyCollection<string> ReferencesPaths { get; set; }
        public string MethodTemplateName { get; set; }
        public string MethodConfigHashSum { get; set; }
        /// <summary>The template line where the method code starts.</summary>
        public int MethodOffset { get; set; }
        public string SourceCode { get; set; }
    }
}
