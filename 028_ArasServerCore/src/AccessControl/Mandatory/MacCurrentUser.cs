/*
 * Holds per-user data in read-only dictionaries keyed by string; only UserData starts non-null, as
 * an empty dictionary.
 */
using System.Collections.Generic;

using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal class MacCurrentUser
    {
        internal IReadOnlyDictionary<string, bool> XClassClassifications;
        internal IReadOnlyDictionary<string, bool> XPropertyDefinitions;
        internal IReadOnlyDictionary<string, object> UserData = new Dictionary<string, object>();
        internal IReadOnlyDictionary<string, object> XProperties;
    }
}
