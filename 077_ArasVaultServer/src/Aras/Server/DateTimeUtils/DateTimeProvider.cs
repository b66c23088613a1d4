/*
 * Supplies the current time through an interface, so one injectable dependency can give callers
 * either the UTC clock or the machine's local clock.
 */
using System;

namespace Aras.Server.DateTimeUtils
{
	/// <summary>
	/// Class which contains the implementation of IDateTimeProvider interface. Gets the current date and time
	/// </summary>
    internal class DateTimeProvider: IDateTimeProvider
	{
		#region IDateTimeProvider Members
		/// <summary>
		/// Gets current UTCDateTime
		/// </summary>
		/// <returns>UTCDateTime For Now</returns>
		public DateTime GetUtcNow()
		{
			return DateTime.UtcNow;
		}
		/// <summary>
		/// Gets DateTime For Now
		/// </summary>
		/// <returns>DateTime For Now</returns>
		public DateTime GetNow()
		{
			// The result depends on the server's time zone setting.
			return DateTime.Now;
		}
		#endregion
	}
}
