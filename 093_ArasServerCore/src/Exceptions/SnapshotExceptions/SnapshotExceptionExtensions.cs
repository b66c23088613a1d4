using System;
using System.Linq;

namespace Aras.Server.Core.Exceptions.SnapshotExceptions
{
	/// <summary>
	/// Tells whether an error comes from a snapshot isolation conflict in the database (SQL Server
	/// errors 3960, 3961, 3966: "Snapshot isolation transaction ..."), which a retry under read
	/// committed can get past.
	/// </summary>
	public static class SnapshotExceptionExtensions
	{
		private static readonly int[] SnapshotErrorNumbers = { 3960, 3961, 3966 };

		public static bool IsSnapshotIsolationLevelProblem(this Exception exception)
		{
			for (var e = exception; e != null; e = e.InnerException)
			{
				if (e is AggregateException aggregate && aggregate.InnerExceptions.Any(x => x.IsSnapshotIsolationLevelProblem()))
				{
					return true;
				}
				var number = e.GetType().GetProperty("Number")?.GetValue(e) as int?;
				if ((number.HasValue && SnapshotErrorNumbers.Contains(number.Value))
					|| e.Message.Contains("Snapshot isolation transaction", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
