/*
 * Tests the customizations framework. Plug-in assemblies are compiled at run time with Roslyn and
 * loaded from folders, and the server is shown running such a customization. Further tests check
 * that two customizations of one action are refused, that add-ons get their declared Autofac
 * lifetimes, and that the executor passes through to the next step. Greet and the three add-on
 * types serve as fixtures. The server test swaps the process-wide resolver held in a private
 * static field and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Mediator.Customization;
using Aras.Server.CustomizationsFramework;
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders.Factory;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyLoader;
using Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyPathFinder;
using Aras.Server.CustomizationsFramework.Autofac.DependencyInjection;
using Aras.Server.CustomizationsFramework.Autofac.Mediator;
using Autofac;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Serilog;
using Xunit;

namespace Backend.Tests.CustomizationsFramework;

/// <summary>
/// The action that generated customizations wrap. It returns a string, and the customization
/// upper-cases it and appends "!".
/// </summary>
public sealed record Greet(string Name) : IAction<string>;

public interface ISingletonAddOn;
public interface IScopedAddOn;
public interface ITransientAddOn;

/// <summary>
/// The AddOn attribute gives the interface an add-on serves and its lifetime. RegisterAddOns reads
/// it through AddOnsResolver.
/// </summary>
[AddOn(typeof(ISingletonAddOn), AddOnLifeTime.Singleton)]
public sealed class SingletonAddOn : ISingletonAddOn;

[AddOn(typeof(IScopedAddOn), AddOnLifeTime.Scoped)]
public sealed class ScopedAddOn : IScopedAddOn;

[AddOn(typeof(ITransientAddOn), AddOnLifeTime.Transient)]
public sealed class TransientAddOn : ITransientAddOn;

[Xunit.Collection(nameof(Backend.Tests.Support.InnovatorServerHost))]
public class CustomizationsFrameworkTests
{
    /// <summary>
    /// A logger configured with no sinks.
    /// </summary>
    private static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

    // A customization as a plug-in ships it: its own assembly that wraps the default Greet handler.
    private static string Customization(string name) => $$"""
        using Aras.Mediator;
        using Aras.Mediator.Customization;
        using Backend.Tests.CustomizationsFramework;
        public sealed class {{name}} : IActionHandlerCustomization<Greet, string>
        {
            public string Invoke(Greet action, IActionHandler<Greet, string> defaultHandler) =>
                defaultHandler.Invoke(action).ToUpperInvariant() + "!";
        }
        """;

    private static void CompileTo(string dllPath, string source)
    {
        // References every trusted platform assembly plus the assemblies of IAction,
        // IActionHandlerCustomization and Greet, removing duplicate paths so that no file is
        // referenced twice.
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Concat(new[] { typeof(IAction).Assembly, typeof(IActionHandlerCustomization<,>).Assembly, typeof(Greet).Assembly }
                .Select(a => a.Location))
            .Distinct()
            .Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create(Path.GetFileNameWithoutExtension(dllPath),
            [CSharpSyntaxTree.ParseText(source)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        // The folder must exist before Emit writes the DLL.
        Directory.CreateDirectory(Path.GetDirectoryName(dllPath));
        var result = compilation.Emit(dllPath);
        // On a failed compile, the diagnostics become the assert message.
        Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
    }

    /// <summary>
    /// Each call returns a fresh GUID-named temp folder ending in bin, so tests never load each
    /// other's assemblies.
    /// </summary>
    private static string NewBaseDirectory() =>
        Path.Combine(Path.GetTempPath(), "customizations-" + Guid.NewGuid().ToString("N"), "bin");

    [Fact]
    public async System.Threading.Tasks.Task TheServerRunsACustomizationThatItsCustomizationsFolderHolds()
    {
        // A plug-in that wraps the server's own handler of a login step, as the server loads it from
        // bin/customizations when the process makes its resolver.
        var baseDirectory = NewBaseDirectory();
        // The DLL goes under customizations/Audit, matching the "customizations" folder name in
        // the config below.
        var dll = Path.Combine(baseDirectory, "customizations", "Audit", "Audit.Customizations.dll");
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Concat(new[] { typeof(IAction).Assembly.Location, typeof(Aras.Server.Core.Authenticate.UpdateUserLastLoginDate).Assembly.Location })
            .Distinct().Select(path => MetadataReference.CreateFromFile(path));
        Directory.CreateDirectory(Path.GetDirectoryName(dll));
        // Audit calls the default handler first, then records in AppContext whether
        // IsValidateUserAction was set; the assert reads that record.
        Assert.True(CSharpCompilation.Create("Audit.Customizations", [CSharpSyntaxTree.ParseText("""
            using Aras.Mediator;
            using Aras.Mediator.Customization;
            using Aras.Server.Core.Authenticate;
            public sealed class Audit : IActionHandlerCustomization<UpdateUserLastLoginDate>
            {
                public void Invoke(UpdateUserLastLoginDate action, IActionHandler<UpdateUserLastLoginDate> defaultHandler)
                {
                    defaultHandler.Invoke(action);
                    System.AppContext.SetData("Audit.LastLogin", action.Options.IsValidateUserAction ? "validated" : "other");
                }
            }
            """)], references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(dll).Success);
        // The private static _instance holds the process's resolver. It is saved, then cleared so
        // that Create below installs one built from this test's folder.
        var instance = typeof(CustomizationResolver).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        var serverResolver = instance.GetValue(null);
        instance.SetValue(null, null);
        try
        {
            // The server's start takes the process's resolver made here.
            CustomizationResolver.Create(new CustomizationsFrameworkConfig("applications", "customizations", baseDirectory, StringComparison.OrdinalIgnoreCase), Logger);
            using var server = new Backend.Tests.Support.InnovatorServerHost(Backend.Tests.Support.InnovatorServerHost.PassFrameworkLicence);
            // Clears the marker so that a value left by an earlier run cannot satisfy the assert.
            AppContext.SetData("Audit.LastLogin", null);

            var reply = await server.SendSoapAsync("ValidateUser", "<Item/>");

            Assert.Equal("admin", reply.SelectSingleNode("//Result/login_name")?.InnerText);
            // "validated" shows the customization ran inside a ValidateUser call, after the
            // default handler.
            Assert.Equal("validated", AppContext.GetData("Audit.LastLogin"));
        }
        finally
        {
            instance.SetValue(null, serverResolver);
        }
    }

    [Fact]
    public void TwoPluginsCustomizingOneActionAreRefused()
    {
        var directory = NewBaseDirectory();
        // Two folders, each with an assembly customizing the same Greet handler.
        CompileTo(Path.Combine(directory, "One", "One.Customizations.dll"), Customization("Shout"));
        CompileTo(Path.Combine(directory, "Two", "Two.Customizations.dll"), Customization("Yell"));
        var assemblies = new CustomizationAssemblyLoader(new AssemblyPathFinder(), Logger, new FileSystem())
            .LoadAssemblies(directory, StringComparison.OrdinalIgnoreCase);

        // The provider refuses the pair, and the message names the customized interface.
        var error = Assert.Throws<MultipleCustomizationsFoundException>(() =>
            new CustomizationsProviderFactory().CreateActionHandlersCustomizationsProvider().GetCustomizations(assemblies));
        Assert.Contains(typeof(IActionHandlerCustomization<Greet, string>).FullName, error.Message);
    }

    [Fact]
    public void AddOnsGetTheirDeclaredLifetimeAndNeverReplaceAService()
    {
        var builder = new ContainerBuilder();
        builder.RegisterAddOns(new AddOnsResolver(typeof(SingletonAddOn), typeof(ScopedAddOn), typeof(TransientAddOn)));
        using var container = builder.Build();
        using var first = container.BeginLifetimeScope();
        using var second = container.BeginLifetimeScope();

        // A singleton is shared across scopes.
        Assert.Same(first.Resolve<ISingletonAddOn>(), second.Resolve<ISingletonAddOn>());
        Assert.Same(first.Resolve<IScopedAddOn>(), first.Resolve<IScopedAddOn>());
        // A scoped add-on is shared within one scope but differs between scopes.
        Assert.NotSame(first.Resolve<IScopedAddOn>(), second.Resolve<IScopedAddOn>());
        // A transient add-on is new on every resolve.
        Assert.NotSame(first.Resolve<ITransientAddOn>(), first.Resolve<ITransientAddOn>());

        var clashing = new ContainerBuilder();
        clashing.RegisterType<SingletonAddOn>().As<ISingletonAddOn>();
        clashing.RegisterAddOns(new AddOnsResolver(typeof(SingletonAddOn)));
        // An add-on whose interface already has a registration makes Build throw instead of
        // replacing that registration.
        Assert.Throws<AddOnAlreadyRegisteredException>(() => clashing.Build());
    }

    [Fact]
    public void CustomizationExecutorPassesThroughAndNeedsANextStep()
    {
        // Built over an empty container, so no customization exists and the executor hands the
        // action straight to the given next step.
        var executor = new ActionHandlerCustomizationExecutor(new ContainerBuilder().Build());

        Assert.Equal("next", executor.Execute<Greet, string>(new Greet("Ann"), _ => "next"));
        // A null next step is refused with InvalidPipelineException.
        Assert.Throws<InvalidPipelineException>(() => executor.Execute<Greet, string>(new Greet("Ann"), null));
    }

    /// <summary>Hands the add-ons registration a fixed add-on map, as the resolver builds it from the attributes.</summary>
    private sealed class AddOnsResolver(params Type[] addOns) : ICustomizationResolver
    {
        /// <summary>
        /// Keys each add-on type by the interface in its AddOn attribute; ToDictionary throws if
        /// two types name the same interface.
        /// </summary>
        public IReadOnlyDictionary<Type, Type> GetAddOns() =>
            addOns.ToDictionary(t => t.GetCustomAttribute<AddOnAttribute>().AddOnInterface);

        /// <summary>
        /// The registration under test needs only GetAddOns, so the other members throw.
        /// </summary>
        public Type GetCustomizationFor(Type interfaceType) => throw new NotSupportedException();
        public Type GetCustomizationFor<TCustomizedInterface>() => throw new NotSupportedException();
        public IReadOnlyDictionary<Type, Type> GetActionHandlersCustomizations() => throw new NotSupportedException();
        public IReadOnlyCollection<Assembly> GetAllAssemblies() => throw new NotSupportedException();
    }
}
