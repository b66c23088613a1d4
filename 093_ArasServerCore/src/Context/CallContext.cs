using System;
using Autofac;

namespace Aras.Server.Core
{
	/// <summary>
	/// The services one server method call may use, resolved from a scope of its own that ends when
	/// the call context is disposed.
	/// </summary>
	public sealed class CallContext : IDisposable
	{
		private readonly ILifetimeScope _scope;

		public CallContext(ILifetimeScope serviceProvider)
		{
			_scope = serviceProvider.BeginLifetimeScope();
		}

		public T GetService<T>() => _scope.Resolve<T>();

		public void Dispose() => _scope.Dispose();
	}
}
