using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.IOM;

namespace Aras.Client.JavaScript
{
    /// <summary>
    /// Builds one ES module text from TypeScript methods grouped by their templates.
    /// </summary>
    static class MethodsWrapper
    {
        /// <summary>
        /// A name starting with a digit is not a valid identifier, so it gets a "$" prefix: "2calc"
        /// becomes "$2calc".
        /// </summary>
        static Regex regex = new Regex("^[0-9]+");
        /// <summary>
        /// Splits a template at its first line starting with "export": text before is the header,
        /// the rest is the per-method export pattern.
        /// </summary>
        static Regex templateSplitterRegex = new Regex(@"(?<import>.*?)\s*(?<export>^\s*?export\s.*)",
            RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        public static string GetMethodsBundleFileContent(Item methods, Item templates, ITypeSciptMethodChecker methodChecker)
        {
            return GetMethodsBundleFileContent(methods.dom, templates.dom, methodChecker);
        }

        public static string GetMethodsBundleFileContent(XmlDocument methodsDoc, XmlDocument templatesDoc, ITypeSciptMethodChecker methodChecker)
        {
            IList<MethodTemplate> templates = ParseXmlData(methodsDoc, templatesDoc);
            WrapMethodsIntoTemplates(templates);

            IList<string> invalidMethods = new List<string>();

            // The checker reads each template's Content, so wrapping must happen first.
            invalidMethods = methodChecker.GetInvalidTypeScriptMethodNames(templates);
            var methodsScriptBuilder = new StringBuilder();
            foreach (MethodTemplate template in templates)
            {
                // Templates with no methods add nothing, not even their header.
                if (template.Methods.Count > 0)
                {
                    methodsScriptBuilder.AppendLine(template.Header);
                    foreach (Method method in template.Methods)
                    {
                        // skip method if it throwing error
                        if (!invalidMethods.Contains(method.Name))
                        {
                            methodsScriptBuilder.AppendLine(method.WrappedContent);
                        }
                    }
                }
            }

            var invalidMethodNamesString = string.Join(',', invalidMethods.Select(x => string.Format(System.Globalization.CultureInfo.InvariantCulture, @"""{0}""", x)));
            // The bundle always ends with this export, an empty array when all methods compile.
            methodsScriptBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, @"export const invalidMethods = [{0}];", invalidMethodNamesString);
            return methodsScriptBuilder.ToString();
        }

        private static void WrapMethodsIntoTemplates(IList<MethodTemplate> templates)
        {
            for (var index = 0; index < templates.Count; index++)
            {
                MethodTemplate template = templates[index];
                var builder = new StringBuilder(template.Header);
                for (var mindex = 0; mindex < template.Methods.Count; mindex++)
                {
                    Method method = template.Methods[mindex];
                    var name = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", regex.IsMatch(method.Name) ? "$" : String.Empty, method.Name);
                    // The placeholders are replaced in order; a "$method_code" inside the name
                    // would be replaced too.
                    var methodBundleContent = template.ExportStatement.Replace("$method_name", name, StringComparison.Ordinal);
                    methodBundleContent = methodBundleContent.Replace("$method_code", method.Code, StringComparison.Ordinal);
                    method.WrappedContent = methodBundleContent;
                    builder.AppendLine(methodBundleContent);
                }
                // Content repeats the header once and then every wrapped method; the checker
                // compiles it as one unit.
                template.Content = builder.ToString();
            }
        }

        private static IList<MethodTemplate> ParseXmlData(XmlDocument methodsDoc, XmlDocument templatesDoc)
        {
            XmlNodeList templateNodes = templatesDoc.SelectNodes("//Item[@type='MethodTemplate']");
            IDictionary<string, MethodTemplate> templatesById = new Dictionary<string, MethodTemplate>();

            foreach (XmlNode templateNode in templateNodes)
            {
                string templateContent = templateNode.SelectSingleNode("template")?.InnerText;

                // Templates with no export line are skipped, and their methods never reach the
                // bundle.
                Match templateParseResult = templateSplitterRegex.Match(templateContent);

                if (templateParseResult.Success)
                {
                    string header = templateParseResult.Groups["import"].Value;
                    string export = templateParseResult.Groups["export"].Value;

                    var id = templateNode.SelectSingleNode("id")?.InnerText;
                    var templateData = new MethodTemplate()
                    {
                        Id = id,
                        Template = templateContent,
                        Header = header,
                        ExportStatement = export,
                        Methods = new List<Method>()
                    };
                    // A repeated id keeps the last template.
                    templatesById[templateData.Id] = templateData;
                }
            }

            XmlNodeList methodNodes = methodsDoc.SelectNodes("//Item[@type='Method']");
            var methods = new Method[methodNodes.Count];
            for (var i = 0; i < methodNodes.Count; ++i)
            {
                XmlNode methodNode = methodNodes[i];
                string templateId = methodNode.SelectSingleNode("template")?.InnerText;
                // Methods whose template id is unknown are dropped.
                if (templatesById.ContainsKey(templateId))
                {
                    var method = new Method()
                    {
                        Code = methodNode.SelectSingleNode("method_code")?.InnerText,
                        Name = methodNode.SelectSingleNode("name")?.InnerText,
                        TemplateId = templateId
                    };
                    methods[i] = method;
                    templatesById[templateId].Methods.Add(method);
                }
            }

            // Dictionary order decides the order of templates in the bundle.
            return templatesById.Values.ToList();
        }
    }
}
