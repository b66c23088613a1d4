/*
 * Pairs an exception type, resolved from its name at construction, with error codes to decide
 * whether a caught exception warrants retrying; an unresolvable name is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace Aras.Vault.Server;

internal record ExceptionType
{
    internal Type Type { get; }
    internal RetryCondition Condition { get; }
    
    internal ExceptionType(string type, List<string> errorCodes)
    {
        try
        {
            Type = Type.GetType(type) ?? throw new ArgumentNullException(nameof(type));
            Condition = new RetryCondition(errorCodes);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to parse Type.", ex);
            throw;
        }
    }
    
    internal bool IsNeedRetry(Exception exc)
    {
        // Exact type comparison, so derived exception types never match.
        if (exc.GetType() != Type)
            return false;
            
        // An empty code list means any HResult of this type is retried.
        if (Condition.ErrorCodes.Count == 0 || Condition.ErrorCodes.Contains(exc.HResult))
            return true;
            
        return false;
    }
}
