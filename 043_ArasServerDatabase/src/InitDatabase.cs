/*
 * Defines an immutable action message carrying an optional database name.
 */
using Aras.Mediator;

namespace Aras.Server.Database
{
	/// <summary>
	/// Omitting the name leaves DatabaseName null.
	/// </summary>
	internal sealed record InitDatabase(string DatabaseName = null) : IAction<bool>;
}
