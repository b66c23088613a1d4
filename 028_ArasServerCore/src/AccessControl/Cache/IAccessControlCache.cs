/*
 * Contract for adding and reading access-control values by string key in a cache.
 */
using System.Diagnostics.CodeAnalysis;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal interface IAccessControlCache
    {
        bool Add([NotNull] string key, [NotNull] object value);

        object Get([NotNull] string key);
    }
}
