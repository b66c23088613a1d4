/*
 * Stops a change to a policy environment attribute while any MAC policy still uses it. Main loads
 * the request AML and reads the item id from it. It then fetches the attribute through MacService
 * and asks which policies reference it. If there are any, it throws, so the change does not go
 * ahead.
 */
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core;

internal sealed class OnBeforeChangePolicyAccessEnvironmentAttribute(
    IErrorLookup errorLookup,
    IServerConnection serverConnection,
    IDatabase database,
    ICacheItemType cacheItemType,
    ICacheProperties cacheProperties,
    ICacheIdentity cacheIdentity,
    ICachePermissions cachePermissions,
    IXProperties xProperties,
    ISessionI18nProvider sessionI18NProvider)
    : IInternalMethod
{
    /// <summary>
    /// Built once per instance, with its own Innovator on the injected connection.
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

    private readonly IErrorLookup _errorLookup = errorLookup;
    private readonly IServerConnection _serverConnection = serverConnection;

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var requestItem = new Innovator(_serverConnection).newItem();
        requestItem.loadAML(inDom.OuterXml);
        string environmentAttributeId = requestItem.getID();

        var environmentAttribute = _macService.GetEnvironmentAttribute(environmentAttributeId);
        
        var policies = _macService.GetMacPoliciesThatUseEnvironmentAttribute(environmentAttribute);

        if (policies.Any())
        {
            // The localized template receives the attribute name and the policy names joined by ",
            // ", for example "Policy A, Policy B".
            throw new InnovatorServerException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("mp_ForbidRemovingEnvironmentAttribute"),
                    environmentAttribute.Name,
                    string.Join(", ", policies.Select(p => p.Name).ToArray())));
        }
    }
}
