/*
 * Contract that finds a method's template name, loads a template by name, and checks whether a
 * method type is supported.
 */
using Aras.Server.Core;

namespace Aras.Server.MethodEvaluation.MethodTemplates
{
  internal interface IMethodTemplateProvider
  {
    TemplateName GetMethodTemplateName(CacheMethodInfo methodInfo);
    MethodTemplate GetMethodTemplate(TemplateName templateName);
    bool MethodTypeSupported(string name);
  }
}
