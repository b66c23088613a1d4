/*
 * Holds a method template's name, its source text and the line offset read from its configuration
 * node; all values are set once when the template provider builds it.
 */
namespace Aras.Server.MethodEvaluation.MethodTemplates
{
    internal sealed class MethodTemplate
    {
        public TemplateName Name { get; }
        public int MethodOffset { get; }
        public string SourceCode { get; }

        internal MethodTemplate(TemplateName name, int methodOffset, string sourceCode)
        {
            Name = name;
            MethodOffset = methodOffset;
            SourceCode = sourceCode;
        }
    }
}
