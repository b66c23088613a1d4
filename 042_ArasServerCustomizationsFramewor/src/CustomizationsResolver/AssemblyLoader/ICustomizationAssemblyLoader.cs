/*
 * Contract for loading the customization assemblies found in a directory, using a string
 * comparison chosen by the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyLoader;

internal interface ICustomizationAssemblyLoader
{
  IReadOnlyCollection<Assembly> LoadAssemblies(string directory, StringComparison comparison);
}
