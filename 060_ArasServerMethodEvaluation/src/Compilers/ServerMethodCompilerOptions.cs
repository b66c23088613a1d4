#region Using directives

using System;
using System.Globalization;

using Aras.Server.Core;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers
{
    #region Class ServerMethodCompilerOptions

    /// <summary>
    ///     The <see cref="IServerMethodCompiler" /> options.
    /// </summary>
    internal class ServerMethodCompilerOptions
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServerMethodCompilerOptions" /> class.
        /// </summary>
        /// <param name="config">The <see cref="IInnovatorServerConfig" />.</param>
        public ServerMethodCompilerOptions(IInnovatorServerConfig config)
        {
            // bool.Parse accepts only "true" or "false" (case-insensitive); any other configured
            // value throws when the options are built.
            CacheMethodAssemblies =
                bool.Parse((string)config.GetOperatingParameter("MethodCacheAssembly", "true"));
            // The default 4320 minutes is 72 hours (3 days). The value must parse as an
            // invariant-culture integer, otherwise construction throws.
            MethodAssembliesCacheExpiration = TimeSpan.FromMinutes(int.Parse((string)config.GetOperatingParameter(
                    "MethodCacheAssemblyExpirationInMinutes",
                    "4320"),
                CultureInfo.InvariantCulture));
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets a value indicating whether compiled method assemblies should be cached.
        /// </summary>
        public bool CacheMethodAssemblies { get; }

        /// <summary>
        ///     Gets the <see cref="TimeSpan" /> expiration of the method assembly. Depends on server settings.
        /// </summary>
        public TimeSpan MethodAssembliesCacheExpiration { get; }

        #endregion
    }

    #endregion
}
