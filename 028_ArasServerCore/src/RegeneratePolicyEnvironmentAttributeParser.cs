/*
 * Asks MacService to regenerate the policy environment attribute parser. The request, output
 * document and event data are ignored.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core;

internal sealed class RegeneratePolicyEnvironmentAttributeParser(
    IServerConnection serverConnection,
    IDatabase database,
    ICacheItemType cacheItemType,
    ICacheProperties cacheProperties,
    ICacheIdentity cacheIdentity,
    ICachePermissions cachePermissions,
    IErrorLookup errorLookup,
    IXProperties xProperties,
    ISessionI18nProvider sessionI18NProvider)
    : IInternalMethod
{
    /// <summary>
    /// All nine dependencies are handed through unchanged; this method itself uses only the
    /// regeneration call.
    /// </summary>
    private readonly MacService _macService = new(
        new Innovator(serverConnection), 
        database, 
        cacheItemType, 
        cacheProperties, 
        cacheIdentity, 
        cachePermissions, 
        errorLookup, 
        xProperties, 
        sessionI18NProvider);

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        _macService.RegeneratePolicyEnvironmentAttributeParser();
    }
}
