/*
 * Fills in the build inputs of a server method assembly from the method configuration and a
 * template. BuildSourceCode sets references, template name, a configuration hash and the line
 * offset on the assembly info. It then makes the final source by substituting placeholders in the
 * template text with values from the assembly info and the template name. The assembly info must
 * already carry the method code, names, interface and event data class before the call.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using Aras.Cryptography;
using Aras.Server.Core;
using Aras.Server.Core.MethodInvocation;
using Aras.Server.MethodEvaluation.MethodConfig;

namespace Aras.Server.MethodEvaluation.MethodTemplates
{
    internal class SourceCodeBuilder : ISourceCodeBuilder
    {
        private readonly IMethodConfigReader _configReader;
        private readonly IMethodConfigAccessor _methodConfigAccessor;
        private readonly IMethodTemplateProvider _methodTemplateProvider;

        public SourceCodeBuilder(IMethodConfigAccessor methodConfigAccessor,
            IMethodTemplateProvider methodTemplateProvider,
            IMethodConfigReader configReader)
        {
            _configReader = configReader;
            _methodConfigAccessor = methodConfigAccessor;
            _methodTemplateProvider = methodTemplateProvider;
        }

        public void BuildSourceCode(ServerMethodAssemblyInfo assemblyInfo, CacheMethodInfo method)
        {
            assemblyInfo.ReferencesPaths = GetReferences(_methodConfigAccessor.GetReferences());
            // Runs before substitution so the template receives the code returned by this step.
            assemblyInfo.MethodCode = MethodWorkaroundModifications.GetModifiedCode(assemblyInfo.MethodId, assemblyInfo.MethodCode);

            var templateNameInfo = _methodTemplateProvider.GetMethodTemplateName(method);

            assemblyInfo.MethodTemplateName = templateNameInfo.Name;
            // SHA-256 over the UTF-8 bytes of the whole configuration XML, so any edit to the
            // configuration changes the stored hash.
            assemblyInfo.MethodConfigHashSum = CalculateHashSum(_configReader.GetMethodConfig().OuterXml);

            var template = _methodTemplateProvider.GetMethodTemplate(templateNameInfo);
            assemblyInfo.MethodOffset = template.MethodOffset;
            var sourceCode = template.SourceCode;

            // Method code is inserted first, so placeholder tokens that appear inside the method
            // code are replaced by the later steps too. $(genericclassname) becomes empty when the
            // template name had no generic argument.
            sourceCode = sourceCode.Replace("$(MethodCode)", assemblyInfo.MethodCode);
            sourceCode = sourceCode.Replace("$(pkgname)", assemblyInfo.NamespaceName);
            sourceCode = sourceCode.Replace("$(clsname)", assemblyInfo.ClassName);
            sourceCode = sourceCode.Replace("$(interfacename)", assemblyInfo.InterfaceName);
            sourceCode = sourceCode.Replace("$(genericclassname)", templateNameInfo.GenericClassName);
            sourceCode = sourceCode.Replace("$(fncname)", assemblyInfo.MethodName);
            assemblyInfo.SourceCode = sourceCode.Replace("$(EventDataClass)", assemblyInfo.EventDataClassName);
        }

        private static string CalculateHashSum(string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            IHashAlgorithmProvider sha = new HashAlgorithmProvider();

            return sha.CreateSha256HashAlgorithm().ComputeHashString(bytes);
        }

        /// <summary>
        /// Collects the inner text of each reference node in document order; an empty node list
        /// yields an empty collection.
        /// </summary>
        private static IReadOnlyCollection<string> GetReferences(XmlNodeList referencesNodes)
        {
            var references = new List<string>(referencesNodes.Count);
            foreach (XmlNode referenceNode in referencesNodes)
            {
                references.Add(referenceNode.InnerText);
            }

            return references;
        }
    }
}
