#region Using directives


#endregion

namespace Aras.Server.MethodEvaluation.Compilers.Abstractions
{
    #region Interface IServerMethodCompilerImpl

    /// <summary>
    ///     Provides method(info) compilation
    /// </summary>
    internal interface IServerMethodCompilerImpl
    {
        #region Methods

        /// <summary>
        ///     Compiles the specified <see cref="ServerMethodCompilationOptions" />.
        /// </summary>
        /// <param name="options">The <see cref="ServerMethodCompilationOptions" /> to compile.</param>
        /// <returns>The <see cref="ServerMethodCompilationResult" />.</returns>
        ServerMethodCompilationResult Compile(ServerMethodCompilationOptions options);

        #endregion
    }

    #endregion
}
