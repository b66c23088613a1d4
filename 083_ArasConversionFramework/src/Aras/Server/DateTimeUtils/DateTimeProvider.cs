/*
 * Supplies the current UTC and local system time behind IDateTimeProvider; the processing
 * strategies read UTC now through it.
 */
using System;

namespace Aras.Server.DateTimeUtils {
	internal class DateTimeProvider : IDateTimeProvider {

        public DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        public DateTime GetNow()
        {
            return DateTime.Now;
        }
    }
}
