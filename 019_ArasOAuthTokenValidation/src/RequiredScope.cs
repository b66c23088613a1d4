namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// Scope a request must hold; a null or empty OnUrl or OnSoapAction matches any value.
    /// </summary>
    internal class RequiredScope
    {
        /// <summary>A scope required on one path (or, with no path, on every request), whatever its SOAP action.</summary>
        internal RequiredScope(string name, string? path = null)
            : this(name, path, null)
        {
        }

        internal RequiredScope(string name, string? onUrl, string? onSoapAction)
        {
            Name = name;
            OnUrl = onUrl;
            OnSoapAction = onSoapAction;
        }

        internal string Name { get; }

        internal string? OnUrl { get; }

        internal string? OnSoapAction { get; }
    }
}
