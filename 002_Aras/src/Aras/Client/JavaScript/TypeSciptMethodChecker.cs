/*
 * Finds the names of TypeScript methods that fail to compile by narrowing down in stages.
 * Templates are compiled in groups of 50 joined by newlines, and a group that compiles clears all
 * its templates. Otherwise each template is compiled alone. For a failing template, its methods'
 * WrappedContent is tried in groups of 50 and then one method at a time. Only names that fail on
 * their own are reported. Each compile starts one esbuild process, so a group that passes saves
 * many calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Client.JavaScript
{
    class TypeSciptMethodChecker: ITypeSciptMethodChecker
    {
        private IJavaScriptCompiler _javaScriptCompiler;
        public TypeSciptMethodChecker(IJavaScriptCompiler javaScriptCompiler)
        {
            _javaScriptCompiler = javaScriptCompiler;
        }

        public IList<string> GetInvalidTypeScriptMethodNames(IList<MethodTemplate> templates)
        {
            List<string> errorMethodNames = new List<string>();
            List<MethodTemplate> segment = new List<MethodTemplate>();

            // The index is one-based, so index % 50 == 0 flushes after every 50th item. With 120
            // templates the loop validates two groups of 50, and the remaining 20 are validated
            // after the loop.
            for (var index = 1; index <= templates.Count; index ++)
            {
                segment.Add(templates[index-1]);
                if (index % 50 == 0)
                {
                    errorMethodNames.AddRange(ValidateTemplates(segment));
                    segment.Clear();
                }
            }

            if (segment.Count > 0)
            {
                errorMethodNames.AddRange(ValidateTemplates(segment));
            }

            return errorMethodNames;
        }

        private List<string> ValidateTemplates(IList<MethodTemplate> templates)
        {
            // A group of one skips the combined compile, because ValidateTemplate would repeat
            // that same compile.
            List<string> invalidMethods = new List<string>();

            // check templatess
            if (templates.Count > 1)
            {
                if (_javaScriptCompiler.CompileTypescriptMethods(
                    string.Join(System.Environment.NewLine, templates.Select(x => x.Content))).exitCode == CompilerProcessCode.OK)
                {
                    return invalidMethods;
                }
            }

            foreach (var template in templates)
                invalidMethods.AddRange(ValidateTemplate(template));

            return invalidMethods;
        }

        private List<string> ValidateTemplate(MethodTemplate template)
        {
            List<string> invalidMethods = new List<string>();

                // check template
            if (_javaScriptCompiler.CompileTypescriptMethods(template.Content).exitCode == CompilerProcessCode.OK)
            {
                return invalidMethods;
            }

            List<Method> methodsSegment = new List<Method>();
            for (var index = 1; index <= template.Methods.Count; index++)
            {
                methodsSegment.Add(template.Methods[index-1]);
                if (index % 50 == 0)
                {
                    // The group compile is skipped when a batch holds every method of the
                    // template, because the template's Content has already failed. A template with
                    // 30 methods goes straight to per-method compiles, while one with 80 gets
                    // group checks on its batches of 50 and 30.
                    invalidMethods.AddRange(CheckMethods(methodsSegment, methodsSegment.Count == template.Methods.Count));
                    methodsSegment.Clear();
                }
            }

            if (methodsSegment.Count > 0)
            {
                invalidMethods.AddRange(CheckMethods(methodsSegment, methodsSegment.Count == template.Methods.Count));
            }

            return invalidMethods;
        }

        private IList<string> CheckMethods(IList<Method> methods, bool skipWholeCheck)
        {
            var invalidMethodNames = new List<string>();

            if (!skipWholeCheck && methods.Count > 1)
            {
                if (_javaScriptCompiler.CompileTypescriptMethods(
                    string.Join(System.Environment.NewLine, methods.Select(x => x.WrappedContent))).exitCode == CompilerProcessCode.OK)
                {
                    return invalidMethodNames;
                }
            }

            foreach (var method in methods)
            {
                if (_javaScriptCompiler.CompileTypescriptMethods(method.WrappedContent).exitCode == CompilerProcessCode.Error)
                {
                    invalidMethodNames.Add(method.Name);
                }
            }
            return invalidMethodNames;
        }
    }
}
