/*
 * Turns message names into text. Every overload fetches the template through ICacheErrorLookup
 * and, when it is non-empty, fills its placeholders with string.Format under the invariant
 * culture.
 */
using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Localization;

internal class ErrorLookupInternal : IErrorLookup
{
    private readonly ICacheErrorLookup _cache;

    public ErrorLookupInternal(ICacheErrorLookup Cache)
    {
        _cache = Cache;
    }

    public string Lookup(string name)
    {
        return LookupMessage(name);
    }

    public string Lookup(string name, string par1)
    {
        // The count argument decides how many of the three values reach string.Format; slots that
        // are not used are given empty strings.
        return ComposeMessage(name, par1, string.Empty, string.Empty, 1);
    }

    public string Lookup(string name, string par1, string par2)
    {
        return ComposeMessage(name, par1, par2, string.Empty, 2);
    }

    public string Lookup(string name, object par1, string par2, string par3)
    {
        return ComposeMessage(name, par1, par2, par3, 3);
    }

    public string Lookup(string name, params object[] parameters)
    {
        var result = LookupMessage(name);

        // Formatting is skipped for a null or empty template, so a null or empty name returns null
        // unchanged.
        if (!string.IsNullOrEmpty(result))
        {
            result = string.Format(CultureInfo.InvariantCulture, result, parameters);
        }

        return result;
    }

    private string ComposeMessage(string name, object par1, object par2, object par3, int reps)
    {
        var result = LookupMessage(name);
        if (!string.IsNullOrEmpty(result))
        {
            // Example: the template "Item {0} of {1}" with reps 2, par1 "A" and par2 "B" gives
            // "Item A of B". A reps value outside 1–3 returns the template unformatted.
            result = reps switch
            {
                1 => string.Format(CultureInfo.InvariantCulture, result, par1),
                2 => string.Format(CultureInfo.InvariantCulture, result, par1, par2),
                3 => string.Format(CultureInfo.InvariantCulture, result, par1, par2, par3),
                _ => result
            };
        }

        return result;
    }

    private string LookupMessage(string name)
    {
        var result = _cache.GetLookupMessage(name);
        return result;
    }
}
