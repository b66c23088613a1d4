/*
 * Immutable holder for one required scope name together with its URL and SOAP action values.
 */
namespace Aras.OAuth.Configuration
{
    internal class RequiredScope
    {
        internal RequiredScope(string name, string onUrl, string onSoapAction)
        {
            Name = name;
            OnUrl = onUrl;
            OnSoapAction = onSoapAction;
        }

        internal string Name { get; }

        internal string OnUrl { get; }

        internal string OnSoapAction { get; }
    }
}
