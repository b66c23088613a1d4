/*
 * Loads the assemblies found under each immediate subdirectory of a customization directory, and
 * gives every subdirectory its own CustomizationLoadContext named after the folder. LoadAssemblies
 * walks the subdirectories, and LoadAssembliesFromSubDirectories gathers the DLL paths and the
 * optional shared.txt pattern list. LoadAssembly then loads each DLL into the returned list and,
 * when the DLL is listed as shared, into a second list. That shared list is offered to the default
 * load context through its Resolving event, so code in the default context can bind to those
 * assemblies by full name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using Aras.Mediator;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyPathFinder;
using Serilog;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyLoader
{
  internal class CustomizationAssemblyLoader : ICustomizationAssemblyLoader
  {
    private readonly IAssemblyPathFinder _assemblyPathFinder;
    private readonly ILogger _logger;
    private readonly IFileSystem _filesystem;

    public CustomizationAssemblyLoader(IAssemblyPathFinder assemblyPathFinder, ILogger logger, IFileSystem filesystem)
    {
      _assemblyPathFinder = assemblyPathFinder;
      _logger = logger;
      _filesystem = filesystem;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IReadOnlyCollection<Assembly> LoadAssemblies(string directory, StringComparison comparison)
    {
      // A missing directory is not an error: the caller gets an empty collection and no Resolving
      // handler is attached.
      if (!_filesystem.Directory.Exists(directory))
      {
        _logger.Warning("Cannot load customization assemblies. Directory {Directory} does not exist.", directory);
        return [];
      }

      var assemblies = new List<Assembly>();
      var sharedAssemblies = new List<Assembly>();
      _logger.Information("Loading customization assemblies from {Directory}.", directory);

      var customizationsDirectories = _filesystem.Directory.GetDirectories(directory);
      LoadAssembliesFromSubDirectories(comparison, customizationsDirectories, assemblies, sharedAssemblies);

      _logger.Information("All assemblies from {Directory} were loaded.", directory);

      // Attached after loading, once per call; the resolver calls this twice, so two handlers are
      // registered, each over its own shared list.
      AssemblyLoadContext.Default.Resolving += ResolveSharedAssembly;
      _logger.Information("Shared assemblies were loaded for server methods.");

      return new ReadOnlyCollection<Assembly>(assemblies);

      // Re-use shared assemblies loaded for server methods
      Assembly ResolveSharedAssembly(AssemblyLoadContext _, AssemblyName assemblyName)
      {
        // Matches the exact full name, version and culture included; returning null leaves the
        // request to other handlers or to normal failure.
        return sharedAssemblies.FirstOrDefault(p => p.FullName == assemblyName.FullName);
      }
    }

    private void LoadAssembliesFromSubDirectories(StringComparison comparison, string[] customizationDirectories,
      List<Assembly> assemblies, List<Assembly> sharedAssemblies)
    {
      foreach (var customizationDirectory in customizationDirectories)
      {
        _logger.Information("Loading assemblies from {Directory}.", customizationDirectory);

        // Any invalid path character aborts the whole load with ArgumentException, including
        // subdirectories not yet processed.
        if (_filesystem.Path.GetInvalidPathChars().Any(c => customizationDirectory.Contains(c, StringComparison.Ordinal)))
        {
          _logger.Error("Invalid path: {Directory}", customizationDirectory);
          throw new ArgumentException($"Invalid path: {customizationDirectory}");
        }

        string[] allSharedDllsPathes = Array.Empty<string>();

        var sharedTxtPath = _filesystem.Path.Combine(customizationDirectory, "shared.txt");
        if (_filesystem.File.Exists(sharedTxtPath))
        {
          _logger.Information("Found shared.txt file in {Directory}.", customizationDirectory);

          // Include shared DLLs dynamically
          allSharedDllsPathes = _filesystem.File.ReadAllLines(sharedTxtPath)
            .Select(line => line.Trim())
            .Where(line => line.Length > 0)
            .ToArray();
        }

        var context = new CustomizationLoadContext(Path.GetFileName(customizationDirectory));

        var allDllsInCustomizationDirectory = _assemblyPathFinder.GetMatchingPaths(customizationDirectory, [ "*.dll" ], comparison);
        // With no shared.txt the pattern list is empty, so no path matches and nothing from this
        // folder is shared.
        var sharedAssembliesPaths = _assemblyPathFinder.GetMatchingPaths(customizationDirectory, allSharedDllsPathes, comparison);

        foreach (var path in allDllsInCustomizationDirectory)
        {
          LoadAssembly(assemblies, sharedAssemblies, path, context, sharedAssembliesPaths);
        }

        _logger.Information("Assemblies from {Directory} were loaded.", customizationDirectory);
      }
    }

    private void LoadAssembly(List<Assembly> assemblies, List<Assembly> sharedAssemblies, string path, CustomizationLoadContext context, IEnumerable<string> sharedDllsPathes)
    {
      _logger.Information("Loading assembly {Path}.", path);
      // Reads only the assembly name from the file's metadata, so a restricted assembly is
      // rejected before it is loaded.
      var assemblyName = AssemblyName.GetAssemblyName(path);

      if (RestrictedAssemblies.Contains(assemblyName.Name))
      {
        _logger.Warning("Cannot load assembly {Path}. Assembly is restricted", path);
        return;
      }

      var loadedAssembly = context.LoadFromAssemblyPath(path);
      assemblies.Add(loadedAssembly);
      _logger.Information("Assembly {Path} was loaded.", path);

      // Uses a plain ordinal string match; both lists come from the same finder and base
      // directory, so a shared DLL yields the identical full path.
      if (sharedDllsPathes.Contains(path))
      {
        _logger.Information("Assembly {Path} is shared.", path);
        sharedAssemblies.Add(loadedAssembly);
      }
    }

    /// <summary>
    /// Holds the simple names of the assemblies containing CustomDecoratorAttribute and IAction;
    /// copies of these in a customization folder are skipped, so they are neither returned nor
    /// shared.
    /// </summary>
    private static readonly string[] RestrictedAssemblies =
    {
      typeof(CustomDecoratorAttribute).Assembly.GetName().Name,
      typeof(IAction).Assembly.GetName().Name
    };
  }
} 
