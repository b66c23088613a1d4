/*
 * Turns glob patterns into full paths of matching files under a base directory, using a Matcher
 * with the caller's string comparison. Inputs are validated first: a blank base directory, a blank
 * pattern, or a pattern not ending in .dll (any case) throws ArgumentException, and a null pattern
 * list throws ArgumentNullException. An empty pattern list adds no includes and matches nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.FileSystemGlobbing;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyPathFinder
{
  internal class AssemblyPathFinder : IAssemblyPathFinder
  {
    public IEnumerable<string> GetMatchingPaths(string baseDirectory, IEnumerable<string> patterns, StringComparison comparison)
    {
      if (string.IsNullOrWhiteSpace(baseDirectory))
      {
        throw new ArgumentException("Base directory cannot be null or empty.");
      }
      if (patterns == null)
      {
        throw new ArgumentNullException(nameof(patterns));
      }
      
      var matcher = new Matcher(comparison);
      foreach (var pattern in patterns)
      {
        if (string.IsNullOrWhiteSpace(pattern))
        {
          throw new ArgumentException("Pattern cannot be null or empty.");
        }
        if (!pattern.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
        {
          throw new ArgumentException($"Pattern '{pattern}' doesn't end with '.dll' extenstion.");
        }
        matcher.AddInclude(pattern);
      }

      var result = matcher.GetResultsInFullPath(baseDirectory);
      return result;
    }
  }
} 
