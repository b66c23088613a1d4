namespace Aras.Server.Core
{
	/// <summary>
	/// Prepares a database for serving requests (its caches and generated SQL modules).
	/// </summary>
	public interface IDatabaseInitializer
	{
		void Initialize(string databaseId);
	}

	/// <summary>
	/// A named application lock in the database, given up on a timeout.
	/// </summary>
	public interface ILockerWithTimeout
	{
		/// <summary>The lock, or null when it was not taken; lockResult is negative on failure.</summary>
		object TryGetLock(string lockName, int timeoutMilliseconds, ref int lockResult);

		void ReleaseLock(object dbLock);
	}
}
