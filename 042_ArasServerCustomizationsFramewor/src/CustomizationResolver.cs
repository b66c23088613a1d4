/*
 * Loads customization assemblies once and answers which implementation types replace or extend
 * given interfaces. Create builds the single process-wide instance. Its constructor eagerly loads
 * two assembly sets, add-ons-only and customizations, each from a directory under BaseDirectory.
 * The three lookup tables are built by providers from the factory on first request and then cached
 * in fields, so later calls return the same dictionary. Add-ons are searched in both sets, while
 * decorators and action handler customizations are searched only in the customizations set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders.Factory;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyLoader;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyPathFinder;
using Serilog;

namespace Aras.Server.CustomizationsFramework.Autofac
{
  internal sealed class CustomizationResolver : ICustomizationResolver
  {
    /// <summary>
    /// Stays null until Create succeeds, and Instance exposes it as is.
    /// </summary>
    private static CustomizationResolver _instance;
    private static readonly object LockObject = new();
    private readonly IReadOnlyCollection<Assembly> _addonsOnlyAssemblies;
    private readonly IReadOnlyCollection<Assembly> _customizationsAssemblies;
    private readonly ICustomizationsProviderFactory _customizationsProviderFactory;

    private IReadOnlyDictionary<Type, Type> _customizations;
    private IReadOnlyDictionary<Type, Type> _addOns;
    private IReadOnlyDictionary<Type, Type> _actionHandlersCustomizations;

    public static CustomizationResolver Instance => _instance;

    /// <summary>
    /// Production entry point that wires a loader over the real file system and the default
    /// provider factory.
    /// </summary>
    public static CustomizationResolver Create(CustomizationsFrameworkConfig configuration, ILogger logger)
    {
      return Create(new CustomizationAssemblyLoader(new AssemblyPathFinder(), logger, new FileSystem()),
        new CustomizationsProviderFactory(), configuration);
    }

    internal static CustomizationResolver Create(
      ICustomizationAssemblyLoader loader,
      ICustomizationsProviderFactory customizationsProviderFactory,
      CustomizationsFrameworkConfig config)
    {
      // Checked outside the lock to fail fast, then again inside it so two racing callers cannot
      // both construct; the second one throws InvalidOperationException.
      ValidateSingleInstance();
      lock (LockObject)
      {
        ValidateSingleInstance();
        _instance = new CustomizationResolver(loader, customizationsProviderFactory, config);
      }

      return _instance;
    }

    private static void ValidateSingleInstance()
    {
      if (_instance != null)
      {
        throw new InvalidOperationException("CustomizationResolver instance was already created.");
      }
    }

    private CustomizationResolver(
      ICustomizationAssemblyLoader loader,
      ICustomizationsProviderFactory customizationsProviderFactory,
      CustomizationsFrameworkConfig config)
    {
      _addonsOnlyAssemblies =
        loader.LoadAssemblies(Path.Combine(config.BaseDirectory, config.AddonsOnlyDirectory), config.PathComparison);
      _customizationsAssemblies = loader.LoadAssemblies(
        Path.Combine(config.BaseDirectory, config.CustomizationsDirectory), config.PathComparison);
      _customizationsProviderFactory = customizationsProviderFactory;
    }

    public Type GetCustomizationFor<TCustomizedInterface>()
    {
      return GetCustomizationFor(typeof(TCustomizedInterface));
    }

    /// <summary>
    /// Returns null when the interface has no customization entry, which RegisterCustomization
    /// treats as nothing to decorate.
    /// </summary>
    public Type GetCustomizationFor(Type interfaceType)
    {
      _customizations ??= _customizationsProviderFactory.CreateCustomDecoratorsProvider()
        .GetCustomizations(_customizationsAssemblies);

      _customizations.TryGetValue(interfaceType, out var customization);

      return customization;
    }

    public IReadOnlyDictionary<Type, Type> GetAddOns()
    {
      return _addOns ??= _customizationsProviderFactory.CreateAddOnsProvider().GetCustomizations(GetAllAssemblies());
    }

    public IReadOnlyDictionary<Type, Type> GetActionHandlersCustomizations()
    {
      return _actionHandlersCustomizations ??= _customizationsProviderFactory
        .CreateActionHandlersCustomizationsProvider().GetCustomizations(_customizationsAssemblies);
    }

    /// <summary>
    /// Builds a new list on every call, with add-ons-only assemblies first, so the order is the
    /// same across calls.
    /// </summary>
    public IReadOnlyCollection<Assembly> GetAllAssemblies()
    {
      return _addonsOnlyAssemblies.Concat(_customizationsAssemblies).ToList().AsReadOnly();
    }
  }
} 
