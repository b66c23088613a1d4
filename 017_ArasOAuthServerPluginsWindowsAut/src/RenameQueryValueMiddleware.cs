/*
 * Middleware that, on requests whose path ends with a given path, swaps one exact query value for
 * another and then passes the request on.
 */
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

internal class RenameQueryValueMiddleware
{
    private readonly RequestDelegate _next;
    private readonly PathString _requestPath;
    private readonly string _queryName;
    private readonly string _fromValue;
    private readonly string _toValue;

    public RenameQueryValueMiddleware(RequestDelegate next, PathString requestPath, string queryName, string fromValue, string toValue)
    {
        _next = next;
        _requestPath = requestPath;
        _queryName = queryName;
        _fromValue = fromValue;
        _toValue = toValue;
    }

    public Task Invoke(HttpContext context)
    {
        // Case-insensitive suffix test, so a prefixed path such as /app/connect/authorize also
        // matches; a null path never does.
        if (context.Request.Path.Value?.EndsWith(_requestPath, System.StringComparison.OrdinalIgnoreCase) == true)
        {
            var query = QueryHelpers.ParseQuery(context.Request.QueryString.Value?.ToString(CultureInfo.InvariantCulture));
            // Ordinal whole-value match: a parameter given twice does not equal the single string,
            // so it is left unchanged.
            if (query.TryGetValue(_queryName, out var value) && value == _fromValue)
            {
                query[_queryName] = _toValue;
                context.Request.Query = new QueryCollection(query);
            }
        }
        return _next(context);
    }
}
