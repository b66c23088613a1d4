using Aras.Client.JavaScript;
using Aras.IOM.ServerExtensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Client
{
  /// <summary>
  /// Provides custom extensions for dependency injection container builder.
  /// Extensions allow to declare an Inversion of Control container with specific dependency object implementations.
  /// </summary>
	internal static class TypeScriptBundleProviderExtensions
	{
		/// <summary>
		/// Configures the service collection to use appropriate implementation of the <see cref="ITypeScriptBundleProvider"/> service.
		/// </summary>
		/// <param name="services">An instance of <see cref="IServiceCollection"/>.</param>
		/// <param name="env">An instance of <see cref="IWebHostEnvironment"/></param>
		/// <returns>Returns an instance of <see cref="IServiceCollection"/>.</returns>
		public static IServiceCollection AddTypeScriptBundleProvider(this IServiceCollection services, IWebHostEnvironment env)
		{
			// The choice between file system and server is made once, when the singleton is first
			// resolved; changing the config flag later has no effect until restart.
			services.AddSingleton<ITypeScriptBundleProvider>(serviceProvider =>
			{
				var clientConfig = serviceProvider.GetRequiredService<IClientConfig>();

				if (clientConfig.NeedToGetTypeScriptMethodsFromFileSystem)
				{
					// use TypeScriptFileSystemBundleProvider
					var fileSystem = serviceProvider.GetRequiredService<System.IO.Abstractions.IFileSystem>();
					// Methods are read from the databaseMethods folder under the web root.
					var methodsFolder = fileSystem.Path.Combine(env.WebRootPath, "databaseMethods");

					return new TypeScriptFileSystemBundleProvider(fileSystem, methodsFolder);
				}
				else
				{
					// use TypeScriptInnovatorServerBundleProvider
					var serverConnectionPool = serviceProvider.GetRequiredService<IServerConnectionPool>();
					// The compiler is only resolved on the server path, so it must be registered
					// only when methods are not read from disk.
					var javaScriptCompiler = serviceProvider.GetRequiredService<IJavaScriptCompiler>();
					ITypeSciptMethodChecker typeSciptMethodChecker = new TypeSciptMethodChecker(javaScriptCompiler);

					return new TypeScriptInnovatorServerBundleProvider(serverConnectionPool, typeSciptMethodChecker);
				}
			});

			return services;
		}
	}
}
