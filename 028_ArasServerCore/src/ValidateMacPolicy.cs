/*
 * Validates MAC policies after add or update, and before a promote to the Active state. Main
 * returns at once when the request state flags skip_property_validation. Otherwise it gathers the
 * affected item ids from the event arguments and loads each policy through MacService. Every
 * validation error is collected and joined into one message. Errors are reported as a SOAP fault
 * in outDom rather than thrown, so the caller decides how to surface them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core;

internal class ValidateMacPolicy(
    IServerConnection serverConnection,
    IDatabase database,
    ICacheItemType cacheItemType,
    ICacheProperties cacheProperties,
    ICacheIdentity cacheIdentity,
    ICachePermissions cachePermissions,
    IErrorLookup errorLookup,
    IXProperties xProperties,
    IContextState requestState,
    ISessionI18nProvider sessionI18NProvider) : IInternalMethod
{
    private readonly IServerConnection _serverConnection = serverConnection;
    private readonly IDatabase _database = database;

    private readonly ICacheItemType _cacheItemType = cacheItemType;
    private readonly ICacheProperties _cacheProperties = cacheProperties;
    private readonly ICacheIdentity _cacheIdentity = cacheIdentity;
    private readonly ICachePermissions _cachePermissions = cachePermissions;
    
    private readonly ISessionI18nProvider _sessionI18NProvider = sessionI18NProvider;
    
    private readonly IErrorLookup _errorLookup = errorLookup;
    private readonly IXProperties _xProperties = xProperties;
    private readonly IContextState _requestState = requestState;

    /// <summary>
    /// Main method of AML to validate MacPolicy items.
    /// The method is activated from several events: OnAfterAdd, OnAfterUpdate, OnBeforePromote.
    /// </summary>
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        // Validation runs when the request state is null or the flag is not true.
        if ((bool?)_requestState?["skip_property_validation"] == true)
        {
            return;
        }

        var innovator = new Innovator(_serverConnection);
        var macService = new MacService(innovator, _database, _cacheItemType, _cacheProperties, _cacheIdentity, _cachePermissions, _errorLookup, _xProperties, _sessionI18NProvider);

        // The query is lazy: policies are loaded and validated only when string.Join below
        // enumerates it.
        var errors = ExtractItemDescriptor(eventData)
            .Select(d => macService.GetMacPolicy(d.Id))
            .SelectMany(p => macService.ValidateMacPolicy(p))
            ;

        // With no errors the joined string is empty, so no fault is written.
        string errorMessages = string.Join("\r\n", errors);

        if (!string.IsNullOrEmpty(errorMessages))
        {
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errorMessages);
        }
    }

    private static IEnumerable<ItemDescriptor> ExtractItemDescriptor(object eventData)
    {
        IEnumerable<string> ids;
        if (eventData is OnAfterAddEventArgs add)
        {
            // Falls back to the single Id when the event has no id list.
            ids = add.IdList ?? new List<string> { add.Id };
        }
        else if (eventData is OnAfterUpdateEventArgs update)
        {
            // Falls back to the single Id when NewItemsIds is null.
            ids = update.NewItemsIds ?? new string[] { update.Id };
        }
        else if (eventData is OnBeforePromoteEventArgs promote)
        {
            // Only transitions whose target state is named exactly "Active" are kept, compared
            // case-sensitively. Other promotions yield no ids and so pass validation.
            ids = promote.ItemTransitions.Where(i => IsPromoteToActive(i.Value)).Select(p => p.Key);
        }
        else
        {
            // Any other event argument type is rejected.
            throw new ArgumentException("Invalid argument type.", nameof(eventData));
        }

        return ids.Select(id => new ItemDescriptor(id));
    }

    private static bool IsPromoteToActive(LifeCycleTransitionInfo info)
    {
        return string.Equals(info.ToState.Name, "Active", StringComparison.Ordinal);
    }

    /// <summary>
    /// Holds only the item id taken from the event arguments.
    /// </summary>
    private sealed class ItemDescriptor
    {
        public string Id { get; }

        public ItemDescriptor(string id)
        {
            Id = id;
        }
    }
}
