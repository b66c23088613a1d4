/*
 * Pairs a template name with the generic argument split out of it, which is empty when the name
 * had none.
 */
namespace Aras.Server.MethodEvaluation.MethodTemplates
{
    internal class TemplateName
    {
        public readonly string Name;
        public readonly string GenericClassName;

        public TemplateName(string name, string genericClassName)
        {
            Name = name;
            GenericClassName = genericClassName;
        }
    }
}
