/*
 * Maps each access action to a list of static paths; Deny is the only action declared.
 */
using System.Collections.Generic;

namespace Aras.Client
{
    internal interface IStaticFilesAccessConfiguration
    {
        IDictionary<StaticFileAccessAction, IList<string>> StaticPathAccessList { get; }
    }

    internal enum StaticFileAccessAction
    {
        Deny
    }
}
