namespace Aras.Server.DateTimeUtils
{
    using System;

    /// <summary>
    /// Interface to provide system date & time for component unit tests.
    /// </summary>
    internal interface IDateTimeProvider
    {
        /// <summary>
        /// UTC and local time are separate calls, so a test clock can fix both.
        /// </summary>
        DateTime GetUtcNow();

        DateTime GetNow();
    }
}
