/*
 * Returns the names of the invalid TypeScript methods among the given templates.
 */
using System.Collections.Generic;

namespace Aras.Client.JavaScript
{
    internal interface ITypeSciptMethodChecker
    {
        IList<string> GetInvalidTypeScriptMethodNames(IList<MethodTemplate> templates);
    }
}
