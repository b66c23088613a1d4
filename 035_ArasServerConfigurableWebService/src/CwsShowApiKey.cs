namespace Aras.Server.ConfigurableWebServices;

using Server.Core;
using System.Xml;

/// <summary>
/// This internal method sets the `apikey_federated` property on each item, showing the stored API key or a masked placeholder.
/// </summary>
internal class CwsShowApiKey : IInternalMethod
{
    // Constants
    internal const string ApikeyFederatedPropertyName = "apikey_federated";
    internal const string DefaultApikeyDisplay = "*****************";

    // Fields
    private readonly IApikeySessionStorage _apikeySessionStorage;

    // C-tor
    public CwsShowApiKey(IApikeySessionStorage apikeySessionStorage)
    {
        _apikeySessionStorage = apikeySessionStorage;
    }

    // Main
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        // Every Item node in the document, including nested ones, gets the property.
        foreach (XmlElement item in inDom.SelectNodes("//Item")!)
        {
            var apikey = _apikeySessionStorage.TryGetApikey(item);
            SetFederatedApikey(item, apikey);
        }
    }

    private static void SetFederatedApikey(XmlElement item, string? apikey)
    {
        // An empty or missing stored key shows the fixed mask, so only keys still in session
        // storage are revealed.
        var content = string.IsNullOrEmpty(apikey) ? DefaultApikeyDisplay : apikey;
        XmlItem.SetItemProperty(item, ApikeyFederatedPropertyName, content);
    }
}
