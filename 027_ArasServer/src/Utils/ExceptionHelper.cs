/*
 * Joins the messages of an exception and all its inner exceptions into one string, separated by "
 * ---> ".
 */
using System;
using System.Text;

namespace Aras.Server.Utils
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// With startMessage "Load failed" and an exception "A" whose inner exception is "B", the
        /// result is "Load failed ---&gt; A ---&gt; B". A blank start message is left out, and a
        /// null exception gives only the prefix or an empty string.
        /// </summary>
        public static string FlattenMessages(this Exception exception, string startMessage = null)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(startMessage))
            {
                builder.Append(startMessage);
                builder.Append(" ---> ");
            }

            while (exception != null)
            {
                builder.Append(string.IsNullOrEmpty(exception.Message) ? string.Empty : exception.Message);
                exception = exception.InnerException;
                if (exception != null)
                {
                    builder.Append(" ---> ");                    
                }
            }

            return builder.ToString();
        }
    }
}
