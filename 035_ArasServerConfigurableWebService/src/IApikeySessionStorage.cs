/*
 * Declares saving an API key against an item element and reading it back later.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.ConfigurableWebServices;

internal interface IApikeySessionStorage
{
    void SaveApikey(XmlElement item, string apikey);
    string TryGetApikey(XmlElement item);
}
