/*
 * Maps the compilation options for one server method onto a Roslyn payload. The method type picks
 * the language label, and the assembly info supplies name, source and the debug and warning
 * settings. The reference list is rewritten from its '$(binpath)' form to real locations, then
 * extended with fixed extra assemblies chosen by method id or template name. The compilation
 * builder later reads the payload's References and Symbols when it resolves files and preprocessor
 * symbols.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Aras.Server.Core.MethodInvocation;
using Aras.Server.MethodEvaluation.MethodTypes;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
    #region Class RoslynCompilationPayloadBuilder

    /// <summary>
    ///     Creates the <see cref="RoslynCompilationPayload" />.
    /// </summary>
    internal static class RoslynCompilationPayloadBuilder
    {
        #region Static readonly fields

        /// <summary>
        /// Method ids that get the CMF public API assembly added; compared case-insensitively.
        /// </summary>
        private static readonly string[] CmfMethods =
        {
            "cmf_addElement",
            "cmf_getElement",
            "cmf_getDocument",
            "cmf_updateElement",
            "cmf_deleteElement"
        };

        #endregion

        #region Methods

        /// <summary>
        ///     Creates the <see cref="RoslynCompilationPayload" />.
        /// </summary>
        /// <param name="options">The <see cref="ServerMethodCompilationOptions" />.</param>
        /// <returns>The relevant <see cref="RoslynCompilationPayload" />.</returns>
        public static RoslynCompilationPayload CreatePayload(ServerMethodCompilationOptions options)
        {
            string language;
            // Only C# and Visual Basic are compilable; any other method type throws before a
            // payload is built.
            switch (options.AssemblyInfo.MethodType)
            {
                case CompilableServerMethodType.CSharp:
                    language = "C#";
                    break;

                case CompilableServerMethodType.VisualBasic:
                    language = "Visual Basic";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(options.AssemblyInfo.MethodType));
            }

            // Symbols stays null without event-specific data; the compilation builder checks it
            // with a null-safe Any, so only the default symbols are defined then.
            var payload = new RoslynCompilationPayload(
                language,
                options.AssemblyInfo.AssemblyName,
                options.AssemblyTempDirectory,
                options.AssemblyInfo.SourceCode,
                options.ReferencedAssembliesLocation,
                options.TreatWarningsAsErrors,
                options.IsDebug)
            {
                References = GetReferences(options),
                Symbols = options.AssemblyInfo.HasEventSpecificData ? new List<string> { "EventDataIsAvailable" } : null
            };

            return payload;
        }

        internal static IReadOnlyCollection<string> GetReferences(ServerMethodCompilationOptions options)
        {
            var references = new List<string>(options.AssemblyInfo.ReferencesPaths.Count);
            foreach (string reference in options.AssemblyInfo.ReferencesPaths)
            {
                string referencePath;
                // The two logging assemblies lose their '$(binpath)/' prefix and become bare file
                // names, e.g. '$(binpath)/Microsoft.Extensions.Logging.dll' becomes
                // 'Microsoft.Extensions.Logging.dll', which the compilation builder then looks up
                // under the referenced-assemblies root and its 'refs' folder.
                if (reference.Equals("$(binpath)/Microsoft.Extensions.Logging.Abstractions.dll", StringComparison.OrdinalIgnoreCase)
                    || reference.Equals("$(binpath)/Microsoft.Extensions.Logging.dll", StringComparison.OrdinalIgnoreCase))
                {
                    referencePath = reference.Remove(0, "$(binpath)/".Length);
                }
                else
                {
                    referencePath = reference;
                }

                // Every other entry has the token swapped for the referenced-assemblies location,
                // e.g. '$(binpath)/Foo.dll' with 'C:\bin' gives 'C:\bin/Foo.dll'; this replacement
                // is case-sensitive, unlike the comparison above.
                referencePath = referencePath.Replace("$(binpath)", options.ReferencedAssembliesLocation);

                references.Add(referencePath);
            }

            AddAdditionalReferences(
                references,
                options.AssemblyInfo.MethodId,
                options.AssemblyInfo.MethodTemplateName,
                options.ReferencedAssembliesLocation);

            return references;
        }

        /// <summary>
        /// Appends fixed assemblies from the referenced-assemblies location; the value compared as
        /// methodName is the assembly info's MethodId. An entry can repeat an existing file name,
        /// and the compilation builder keeps only the first path per file name.
        /// </summary>
        private static void AddAdditionalReferences(
            ICollection<string> references,
            string methodName,
            string templateName,
            string referencedAssembliesPath)
        {
            if (string.Equals(methodName, "rb_IntegrationTests", StringComparison.OrdinalIgnoreCase)
                || string.Equals(templateName, "CSharp:Aras.TreeGridView.BuilderMethod", StringComparison.OrdinalIgnoreCase))
            {
                references.Add(Path.Combine(referencedAssembliesPath, "Aras.TreeGridView.dll"));

                // rb_IntegrationTests gets both TreeGridView and QueryBuilder, while the
                // TreeGridView builder template gets only TreeGridView.
                if (string.Equals(methodName, "rb_IntegrationTests", StringComparison.OrdinalIgnoreCase))
                {
                    references.Add(Path.Combine(referencedAssembliesPath, "Aras.QueryBuilder.dll"));
                }
            }

            if (string.Equals(templateName, "CSharp:Aras.Public.Events.EventHandler<T>", StringComparison.OrdinalIgnoreCase))
            {
                references.Add(Path.Combine(referencedAssembliesPath, "Aras.DerivedRelationships.Api.dll"));
            }

            if (CmfMethods.Contains(methodName, StringComparer.OrdinalIgnoreCase))
            {
                references.Add(Path.Combine(referencedAssembliesPath, "Aras.CMF.PublicAPI.dll"));
            }
        }

        #endregion
    }

    #endregion
}
