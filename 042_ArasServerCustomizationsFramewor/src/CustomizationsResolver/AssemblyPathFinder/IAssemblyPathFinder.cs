/*
 * Contract for listing the paths under a base directory that match the given glob patterns, with a
 * comparison chosen by the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.FileSystemGlobbing;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyPathFinder;

internal interface IAssemblyPathFinder
{
    IEnumerable<string> GetMatchingPaths(
        string baseDirectory,
        IEnumerable<string> patterns,
        StringComparison comparison);
}
