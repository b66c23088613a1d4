using System;

namespace Aras.Server.Core
{
	/// <summary>
	/// A failure reported by the database or by a database lock.
	/// </summary>
	public class InnovatorDatabaseException : Exception
	{
		public InnovatorDatabaseException(string message) : base(message)
		{
		}
	}
}
