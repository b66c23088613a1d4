/*
 * Reads method templates and template names from the method configuration. GetMethodTemplateName
 * picks a template for a method from its type's support node. A marker in the method code can
 * override that choice, and a generic argument is split off the name. GetMethodTemplate then loads
 * the chosen template's text and line offset.
 */
using System;

namespace Aras.Server.MethodEvaluation.MethodTemplates
{
    using System.Globalization;

    internal class MethodTemplateProvider : IMethodTemplateProvider
    {
        private readonly MethodConfig.IMethodConfigAccessor _methodConfig;

        public MethodTemplateProvider(MethodConfig.IMethodConfigAccessor methodConfig)
        {
            _methodConfig = methodConfig;
        }

        /// <summary>
        /// Looks up the template node by name and throws InvalidOperationException when none
        /// exists.
        /// </summary>
        public MethodTemplate GetMethodTemplate(TemplateName templateName)
        {
            var node = _methodConfig.GetTemplateNode(templateName.Name);
            if (node == null)
            {
                throw new InvalidOperationException("Method template '"+ templateName.Name+"' is not supported");
            }

            var lineNumberOffsetAttribute = node.GetAttribute("line_number_offset");
            // An empty line_number_offset value gives offset 0. Any other value is parsed with the
            // invariant culture, so a non-numeric value makes Convert.ToInt32 throw.
            int methodOffset = lineNumberOffsetAttribute.Length > 0
                ? Convert.ToInt32(lineNumberOffsetAttribute, CultureInfo.InvariantCulture)
                : 0;

            return new MethodTemplate(templateName, methodOffset, node.InnerText);
        }

        /// <summary>
        /// Get method template file name without path
        /// </summary>
        public TemplateName GetMethodTemplateName(Core.CacheMethodInfo methodInfo)
        {
            // Internal methods have no template, so both names come back empty.
            if (methodInfo.IsInternalMethod)
            {
                return new TemplateName(string.Empty, string.Empty);
            }

            var methodType = methodInfo.MethodType;
            var methodCode = methodInfo.MethodCode;

            var node = _methodConfig.GetSupportNode(methodType);
            if (node != null)
            {
                string templateName = node.GetAttribute("template");

                // A marker in the code overrides the configured template. The text after
                // MethodTemplateName= up to the first semicolon is used, trimmed, but only when
                // that semicolon sits at offset 1 to 104. Example: MethodTemplateName= Main ;
                // gives Main, while a semicolon right after the marker keeps the default.
                int startIndex = methodCode.IndexOf("MethodTemplateName=", StringComparison.Ordinal);
                if (startIndex >= 0)
                {
                    var strTemplateName = methodCode.Substring(startIndex + "MethodTemplateName=".Length);
                    startIndex = strTemplateName.IndexOf(";", StringComparison.Ordinal);
                    if (startIndex > 0 && startIndex < 105)
                    {
                        strTemplateName = strTemplateName.Substring(0, startIndex);
                        strTemplateName = strTemplateName.Trim();
                        templateName = strTemplateName;
                    }
                }

                // A generic argument between the first < and the first > (with < not at position
                // 0) is extracted and replaced by T. Example: Base<Custom> gives Name Base<T> and
                // GenericClassName Custom.
                var sIndex = templateName.IndexOf("<", StringComparison.Ordinal);
                var eIndex = templateName.IndexOf(">", StringComparison.Ordinal);
                if (sIndex > 0 && eIndex > 0 && eIndex > sIndex)
                {
                    var generic = templateName.Substring(sIndex + 1, eIndex - sIndex - 1);
                    templateName = templateName.Replace(generic, "T");
                    return new TemplateName(templateName, generic);
                }

                return new TemplateName(templateName, string.Empty);
            }

            // Reached only when the method type has no support node.
            throw new NotSupportedException("Method type not supported: " + methodType);
        }

        /// <summary>
        /// A type counts as supported exactly when the configuration has a support node for it. The
        /// evaluator uses this to decide whether to run the evaluation action.
        /// </summary>
        public bool MethodTypeSupported(string name)
        {
            return this._methodConfig.GetSupportNode(name) != null;
        }
    }
}
