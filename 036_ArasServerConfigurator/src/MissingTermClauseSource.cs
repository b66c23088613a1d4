using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class MissingTermClauseSource : ExpressionClauseSource
	{
		#region Internal Properties

		/// <summary>
		/// Term that refers to an option missing from the scope.
		/// </summary>
		internal ExpressionTerm Term
        {
			get;
		}

		#endregion	// Internal Properties
	}
}
