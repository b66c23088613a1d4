using System;

namespace Aras.Server.Core.DBClasses.Interfaces
{
	/// <summary>
	/// Transactions over the current scope's connections.
	/// </summary>
	public interface ITransactionManager
	{
		InnovatorDatabase InnovatorDatabase { get; }

		bool HasActiveTransactions { get; }

		void BeginTransaction();

		void CommitTransaction();

		void RollbackTransaction();

		void CommitTransactions();

		void RollbackTransactions();

		/// <summary>Runs the action on a separate connection in its own transaction.</summary>
		void ExecuteInSeparateTransaction(Action<InnovatorDatabase> action);
	}
}
