/*
 * Turns configured string lists into typed error data: ExceptionTypeFactory returns null whenever
 * building an ExceptionType throws, and RetryCondition parses code strings into a list of integers
 * with no duplicates.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace Aras.Vault.Server;

internal class ExceptionTypeFactory
{
    internal ExceptionType Get(string type, List<string> errorCodes)
    {
        try
        {
            return new ExceptionType(type, errorCodes);
        }
        catch (Exception)
        {
            return null;
        }
    }
}

internal record RetryCondition
{
    internal List<int> ErrorCodes => _errorCodes;
    private readonly List<int> _errorCodes = [];

    internal RetryCondition(List<string> codes, int fromBase = 16)
    {
        if (codes is not null)
        {
            foreach (var codeText in codes)
            {
                try
                {
                    // The base defaults to 16, so "1A" becomes 26 and a later "1a" is skipped as a
                    // duplicate; text that cannot be parsed is logged and dropped without stopping
                    // the loop, and a null list leaves ErrorCodes empty.
                    int code = Convert.ToInt32(codeText, fromBase);
                    if (!ErrorCodes.Contains(code))
                    {
                        ErrorCodes.Add(code);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to convert " + codeText + " to int.", ex);
                }
            }
        }
    }
}
