/*
 * Holds the text value returned by the database's [protected].[getProtectionToken]() scalar
 * function. GetInstance gives null when that function does not exist.
 */
using System;
using System.Globalization;

namespace Aras.Server.Core
{
    /// <summary>
    /// The current function protection token: what [protected].[getProtectionToken]() answers.
    /// </summary>
    internal sealed class FunctionProtectionTokenInfo
    {
        private FunctionProtectionTokenInfo(string tokenValue)
        {
            TokenValue = tokenValue;
        }

        public string TokenValue { get; }

        /// <summary>Null while the database has no token function.</summary>
        public static FunctionProtectionTokenInfo GetInstance(InnovatorDatabase database)
        {
            // The existence check comes first, so a database without the function gets null
            // instead of a failing call. type = 'FN' limits the match to a scalar function.
            using (var exists = database.ExecuteSelectCommand("SELECT 1 FROM [sys].[objects] WHERE object_id = OBJECT_ID('[protected].[getProtectionToken]') AND type = 'FN'"))
            {
                if (exists.Eof)
                {
                    return null;
                }
            }

            using (var token = database.ExecuteSelectCommand("SELECT [protected].[getProtectionToken]()"))
            {
                // The first column of the result row is converted to text with the invariant
                // culture.
                return new FunctionProtectionTokenInfo(Convert.ToString(token[0], CultureInfo.InvariantCulture));
            }
        }
    }
}
