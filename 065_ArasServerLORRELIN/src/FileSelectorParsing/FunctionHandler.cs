namespace Aras.Server.Lorrelin.FileSelectorParsing
{
    using System.Collections.Generic;

    /// <summary>
    /// Delegate function to handle specific functions.
    /// </summary>
    /// <param name="paramsEnum">Function parameters.</param>
    /// <returns>Function process result.</returns>
    internal delegate string FunctionHandler(IEnumerable<FunctionParam> paramsEnum);
}
