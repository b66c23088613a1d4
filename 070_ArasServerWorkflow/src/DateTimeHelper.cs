using System;

namespace Aras.Server.Workflow
{
	internal static class DateTimeHelper
	{
		/// <summary>
		/// Difference between date1 and date2 ( number of complete days)
		/// </summary>
		public static long DateDiffInDays(DateTime date1, DateTime date2)
		{
			TimeSpan dateDiff = date2.Subtract(date1);
			double totalDays = dateDiff.TotalDays;

			if (totalDays >= 0)
			{
				return (long) Math.Floor(totalDays);
			}

			// For minus time it must still add 1 day, but without taking a millisecond into
			// account. It's done by multiplying by -1 because Floor function works relative
			// to going to "plus" or "minus" infinity.
			return (long) (Math.Floor(totalDays * -1) * -1);
		}
	}
}
