namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// Scope a request must hold; a null or empty OnUrl or OnSoapAction matches any value.
    /// </summary>
    internal class RequiredScope
    {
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
