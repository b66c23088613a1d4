/*
 * Immutable settings for locating customization assemblies. Both directories are combined with
 * BaseDirectory, which defaults to "." (the working directory), and PathComparison, which defaults
 * to OrdinalIgnoreCase, is passed on to glob matching.
 */
using System;

namespace Aras.Server.CustomizationsFramework.Autofac
{
  internal class CustomizationsFrameworkConfig
  {
    public CustomizationsFrameworkConfig(string addonsOnlyDirectory, string customizationsDirectory, string baseDirectory = ".", StringComparison pathComparison = StringComparison.OrdinalIgnoreCase)
    {
      AddonsOnlyDirectory = addonsOnlyDirectory;
      CustomizationsDirectory = customizationsDirectory;
      PathComparison = pathComparison;
      BaseDirectory = baseDirectory;
    }

    public string AddonsOnlyDirectory { get; }
    public string CustomizationsDirectory { get; }
    public string BaseDirectory { get; }
    public StringComparison PathComparison { get; }
  }
} 
