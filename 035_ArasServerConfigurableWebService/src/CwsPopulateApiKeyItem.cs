/*
 * Fills an API key item before it is saved. It creates a new key from the database id and writes
 * it to the apikey property. If key_user is blank, it creates a user item from the source's keyed
 * name and the item's name. Finally it stores the key in session storage for this item. The key is
 * set before storage, so both hold the same string.
 */
namespace Aras.Server.ConfigurableWebServices;

using Aras.ConfigurableWebServices.Authentication;
using Server.Core;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

internal class CwsPopulateApiKeyItem : IInternalMethod
{
    // Constants
    const string ApiKeyPropertyName = "apikey";
    const string KeyUserPropertyName = "key_user";

    // Fields
    private readonly IDatabase _database;
    private readonly IApikeySessionStorage _apikeySessionStorage;
    private readonly IErrorLookup _errorLookup;
    private readonly IApiKeyUserAmlCreator _apiKeyUserItemCreator;

    // C-tor
    public CwsPopulateApiKeyItem(IDatabase database, IApikeySessionStorage apikeySessionStorage, IErrorLookup errorLookup, IApiKeyUserAmlCreator apiKeyUserItemCreator)
    {
        _database = database;
        _apikeySessionStorage = apikeySessionStorage;
        _errorLookup = errorLookup;
        _apiKeyUserItemCreator = apiKeyUserItemCreator;
    }

    // Main
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var item = Soap.GetNotNullRequestItem(inDom, _errorLookup);

        // Every call makes a new key, so running this method twice on one item replaces the first
        // key.
        var apikey = ApiKey.Create(_database.Id).ToString();

        AddApikey(item, apikey);

        TryAddUser(item);

        SaveApikeyToSession(item, apikey);
    }

    private static void AddApikey(XmlElement item, string apikey)
    {
        XmlItem.SetItemProperty(item, ApiKeyPropertyName, apikey);
    }

    private void SaveApikeyToSession(XmlElement item, string apikey)
    {
        _apikeySessionStorage.SaveApikey(item, apikey);
    }

    private void TryAddUser(XmlElement item)
    {
        // A missing, empty or whitespace-only key_user counts as blank. Only then is a user
        // created, so an existing user is never replaced.
        if (string.IsNullOrWhiteSpace(XmlItem.GetItemProperty(item, $"//{KeyUserPropertyName}")))
        {
            // The keyed_name attribute of source_id and the item's name element are passed to the
            // user creator, which returns the value stored as key_user.
            var keyUserKeyedName = XmlItem.GetItemPropertyAttribute(item, "source_id", "keyed_name");
            var keyUserName = BaseXml.GetNodeElement(item, "name");
            var userItem = _apiKeyUserItemCreator.Create(keyUserKeyedName, keyUserName);
            XmlItem.SetItemProperty(item, KeyUserPropertyName, userItem);
        }
    }
}
