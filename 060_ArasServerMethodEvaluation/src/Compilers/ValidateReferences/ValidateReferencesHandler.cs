/*
 * Rejects a compile request when any reference path mentions one of a fixed set of internal
 * abstraction library names, throwing InnovatorServerException before the server method compiler
 * derives options or compiles.
 */
#region Using directives

using System.Collections.Generic;
using System.Linq;

using Aras.Server.Core;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.ValidateReferences
{
    #region ValidateReferencesHandler

    /// <summary>
    ///     Handler that validates whether some of the provided references are prohibited.
    /// </summary>
    internal class ValidateReferencesHandler : ICommand<ValidateReferencesRequest>
    {
        #region Methods

        /// <summary>
        /// Sole entry point; it does nothing beyond the forbidden-library check and returns
        /// normally when no name matches.
        /// </summary>
        public void Execute(ValidateReferencesRequest validateReferencesRequest)
        {
            ThrowExceptionIfForbiddenLibrariesAreUsed(validateReferencesRequest);
        }

        /// <summary>
        ///     Throws if any of the requested references points to a forbidden library.
        /// </summary>
        /// <param name="validateReferencesRequest">The <see cref="ValidateReferencesRequest" />.</param>
        private static void ThrowExceptionIfForbiddenLibrariesAreUsed(ValidateReferencesRequest validateReferencesRequest)
        {
            // Checks names in list order and stops at the first one found, so only that library is
            // named in the error; an empty reference list passes.
            foreach (string libraryName in ForbiddenLibraries)
            {
                // Matching is an ordinal, case-sensitive substring test, so a name inside a longer
                // path such as '$(binpath)/Aras.Server.Core.Abstractions.Internal.dll' matches,
                // while a differently cased spelling does not.
                if (validateReferencesRequest.ReferencesPaths.Any(x => x.Contains(libraryName)))
                {
                    throw new InnovatorServerException(
                        $"'{libraryName}' library is forbidden to be used in method-config.xml. Some more details can be found in Innovator/Server/README.md file or please contact Administrator to fix the problem");
                }
            }
        }

        #endregion

        #region Static readonly fields

        /// <summary>
        ///     Libraries that are forbidden to be referenced from method-config.xml
        /// </summary>
        private static readonly IReadOnlyCollection<string> ForbiddenLibraries = new List<string>
        {
            "Aras.Server.Core.Abstractions.Internal",
            "Aras.Server.InBasket.Abstractions.Internal",
            "Aras.Server.Configurator.Abstractions.Internal",
            "Aras.Server.Workflow.Abstractions.Internal",
            "Aras.Server.Lorrelin.Abstractions.Internal",
            "Aras.Server.Lifecyle.Abstractions.Internal",
            "Aras.Server.Mailing.Abstractions.Internal",
            "Aras.Server.WhereUsed.Abstractions.Internal",
            "Aras.Server.AccessControl.Abstractions.Internal",
            "Aras.Server.Conversion.Abstractions.Internal"
        };

        #endregion
    }

    #endregion
}
