using System.Configuration;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// A scope that token validation requires, on every request or only on a URL or SOAP action.
    /// </summary>
    internal class RequiredScopeElement : ConfigurationElement
    {
        [ConfigurationProperty(Constants.Name)]
        internal string Name => (string)this[Constants.Name];

        [ConfigurationProperty(Constants.OnUrl)]
        internal string OnUrl => (string)this[Constants.OnUrl];

        [ConfigurationProperty(Constants.OnSoapAction)]
        internal string OnSoapAction => (string)this[Constants.OnSoapAction];
    }
}
