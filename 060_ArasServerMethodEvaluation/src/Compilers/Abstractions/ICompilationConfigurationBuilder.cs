#region Using directives


using Aras.IOM;
using Aras.Server.Core;

using Microsoft.Extensions.Caching.Memory;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Abstractions
{
    #region Interface ICompilationConfigurationBuilder

    /// <summary>
    ///     Builds the <see cref="ServerMethodCompilationOptions" />.
    /// </summary>
    internal interface ICompilationConfigurationBuilder
    {
        #region Methods

        /// <summary>
        ///     Builds the <see cref="ServerMethodCompilationOptions" />.
        /// </summary>
        /// <param name="assemblyInfo">The <see cref="ServerMethodAssemblyInfo" />.</param>
        /// <param name="method">The <see cref="CacheMethodInfo" />.</param>
        /// <returns>The relevant <see cref="ServerMethodCompilationOptions" />.</returns>
        ServerMethodCompilationOptions GetCompilationConfiguration(
            ServerMethodAssemblyInfo assemblyInfo,
            CacheMethodInfo method);

        #endregion
    }

    #endregion
}
