/*
 * Declares configurator services for creating a scope solver from a scope or a read-only scope,
 * optionally with extended term forms. They also read an item's target scope and build a scope
 * from an item.
 */
using Aras.IOM;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator.Abstractions.Internal
{
	public interface IConfiguratorServices
	{
		IScopeSolver CreateSolver( Scope scope );

		IScopeSolver CreateSolver( Scope scope, bool supportExtendedTermForms );

		IScopeSolver CreateSolver( ReadOnlyScope scope );

		ReadOnlyScope GetScope( Item targetScopeItem );
	}

	public interface IScopeResolverModule
	{
		Scope BuildScope( Item item );
	}
}
