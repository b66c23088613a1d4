/*
 * Decides whether an AML write touches system properties and, if so, runs it through an internal
 * DSS method instead of the normal apply path. ApplyDssIfNeeded skips OData action requests. It
 * picks DssSyncAdd for POST, or DssSyncUpdate for PUT and PATCH, when any element in the request
 * tree has a matching name, and it requires the logged-on user to hold the system-overrides scope.
 * When it proceeds, Item elements with add, update, edit or merge actions get DSS actions, and
 * added items get id, config_id, generation, major_rev and a state flag filled in. The chosen
 * method is then resolved from the factory and invoked with a fresh result document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices;
internal class CwsSysPropertiesRequestExecutor : ICwsSysPropertiesRequestExecutor
{
    /// <summary>
    /// Element names that make PUT and PATCH use DssSyncUpdate; the lookup is by LocalName with the
    /// default ordinal, case-sensitive set comparer.
    /// </summary>
    internal static readonly ICollection<string> DssUpdatableProperties = new HashSet<string>
                                                                              {
                                                                                  "created_by_id",
                                                                                  "created_on",
                                                                                  "current_state",
                                                                                  "generation",
                                                                                  "is_released",
                                                                                  "modified_on",
                                                                                  "modified_by_id",
                                                                                  "state",
                                                                              };

    /// <summary>
    /// POST recognises the same names plus not_lockable, so a POST setting only not_lockable goes
    /// through DSS while a PATCH doing the same does not.
    /// </summary>
    internal static readonly ICollection<string> DssAddableProperties =
        new HashSet<string>(DssUpdatableProperties) { "not_lockable" };

    private readonly IInternalMethodsFactory _internalMethodsFactory;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly ICacheItemType _cacheItemType;
    private readonly IRevisions _revisions;
    private readonly IGuidModule _guid;
    private readonly ILogger<CwsSysPropertiesRequestExecutor> _logger;

    public CwsSysPropertiesRequestExecutor(
        IInternalMethodsFactory internalMethodsFactory,
        ILogonUserInfo logonUserInfo,
        ICacheItemType cacheItemType,
        IRevisions revisions,
        IGuidModule guid,
        ILogger<CwsSysPropertiesRequestExecutor> logger)
    {
        _internalMethodsFactory = internalMethodsFactory;
        _logonUserInfo = logonUserInfo;
        _cacheItemType = cacheItemType;
        _revisions = revisions;
        _guid = guid;
        _logger = logger;
    }

    public bool ApplyDssIfNeeded(XmlDocument amlRequest, CwsProcessingContext processingContext, out XmlDocument amlResponse)
    {
        using var useDssActivity = CwsTraceUtils.Source?.StartActivity("Apply AML via DSS if needed");

        XmlElement itemNode = amlRequest.DocumentElement!;
        if (ShouldPerformSystemPropertiesModification(
            itemNode,
            processingContext,
            out string? methodName))
        {
            ChangeItemsActionToCorrespondingDssAction(itemNode);
            _logger.LogActionExecutionWithData("Request AML changed corresponding to DSS", amlRequest.OuterXml);

            // The document passed on is the one whose actions were just rewritten in place, so the
            // caller's reference also now carries the dss_ actions.
            amlResponse = ExecuteMethod(amlRequest, methodName!);
            return true;
        }

        // A null response tells the caller to execute the AML itself.
        amlResponse = null!;
        return false;
    }

    private bool ShouldPerformSystemPropertiesModification(
        XmlElement itemNode,
        CwsProcessingContext processingContext,
        out string? methodName)
    {
        methodName = null;

        // Action requests are excluded before any body inspection, so they never reach DSS even if
        // they contain system properties, and methodName stays null.
        if (processingContext.ODataUri.Path.IsActionRequest())
        {
            _logger.InformAboutOdataMethod();
            return false;
        }

        HttpRequestMethod requestMethod = processingContext.ODataRules.RequestHttpMethod;
        methodName = GetSuitableDssMethod(requestMethod, itemNode);

        // A required DSS call without the scope falls back to the normal path with a warning
        // rather than failing here.
        if (!string.IsNullOrEmpty(methodName))
        {
            if (_logonUserInfo.HasSysOverridesScope())
            {
                _logger.InformThatDssCallRequired();
                return true;
            }

            _logger.WarnThatNoPermissionsToChangeSystemProperties();
            return false;
        }

        _logger.InformThatNoSystemPropertiesChanged();
        return false;
    }

    private static string? GetSuitableDssMethod(HttpRequestMethod requestMethod, XmlElement itemNode)
    {
        switch (requestMethod)
        {
            case HttpRequestMethod.Post when IsSystemPropertyInItemNode(itemNode, DssAddableProperties):
                return "DssSyncAdd";

            // The when guard covers both PUT and PATCH; any other method, such as GET or DELETE,
            // yields null.
            case HttpRequestMethod.Put or HttpRequestMethod.Patch when IsSystemPropertyInItemNode(itemNode, DssUpdatableProperties):
                return "DssSyncUpdate";

            default:
                return null;
        }
    }

    private static bool IsSystemPropertyInItemNode(XmlElement itemNode, ICollection<string> dssEditableProperties)
    {
        // Recursive search over all descendant elements. For example, a state element inside a
        // nested related Item makes the whole request a DSS call, whatever its depth or parent.
        return itemNode.ChildNodes.OfType<XmlElement>()
            .Any(childNode => childNode.HasChildNodes && IsSystemPropertyInItemNode(childNode, dssEditableProperties)
                           || dssEditableProperties.Contains(childNode.LocalName));
    }

    private void ChangeItemsActionToCorrespondingDssAction(XmlElement itemNode)
    {
        // The //Item XPath is absolute, so it selects Item elements anywhere in the owner
        // document, not only below itemNode; items with other actions, such as get or delete, are
        // left unchanged.
        foreach (XmlElement item in itemNode.SelectNodes("//Item").OfType<XmlElement>())
        {
            switch (item.GetAttribute("action"))
            {
                case "add":
                    item.SetAttribute("action", "dss_syncAdd");
                    item.SetAttribute("doGetItem", "1");
                    InitializeMandatoryProperties(item);

                    break;

                case "update":
                case "edit":
                case "merge":
                    item.SetAttribute("action", "dss_syncUpdate");
                    item.SetAttribute("doGetItem", "1");

                    break;
            }
        }
    }

    private void InitializeMandatoryProperties(XmlElement itemNode)
    {
        ItemTypeInfo itemType = _cacheItemType.GetItemType(itemNode);
        InitializeIdsIfRequired(itemNode);
        InitializeGenerationIfRequired(itemNode);
        InitializeMajorRevIfRequired(itemNode, itemType);
        InitializeStateIfRequired(itemNode);
    }

    private void InitializeIdsIfRequired(XmlElement itemNode)
    {
        var itemId = GetItemId(itemNode);
        var configId = itemNode.GetItemProperty("config_id");

        // Example: id A with no config_id gives config_id A; neither given gives both the same new
        // id from the guid module; both given keeps them as they are.
        if (string.IsNullOrEmpty(itemId) && string.IsNullOrEmpty(configId))
        {
            itemId = configId = _guid.NewId();
            _logger.LogInitializeIdAndConfigId(itemId);
        }
        else if (!string.IsNullOrEmpty(itemId) && string.IsNullOrEmpty(configId))
        {
            configId = itemId;
            _logger.LogInitializeConfigId(configId);
        }
        else if (string.IsNullOrEmpty(itemId) && !string.IsNullOrEmpty(configId))
        {
            itemId = configId;
            _logger.LogInitializeId(itemId);
        }

        // Written both as an attribute and as a property, so both forms carry the same id after
        // the fallback rules above.
        itemNode.SetAttribute("id", itemId);
        itemNode.SetItemProperty("id", itemId);
        itemNode.SetItemProperty("config_id", configId);
    }

    /// <summary>
    /// The id property wins over the id attribute, and the attribute is read only when the property
    /// is missing or empty.
    /// </summary>
    private static string GetItemId(XmlElement itemNode)
    {
        var itemId = itemNode.GetItemProperty("id");

        if (string.IsNullOrEmpty(itemId))
        {
            itemId = itemNode.GetAttribute("id");
        }

        return itemId;
    }

    private void InitializeGenerationIfRequired(XmlElement itemNode)
    {
        if (!itemNode.ItemPropertyExists("generation"))
        {
            itemNode.SetItemProperty("generation", "1");
            _logger.LogInitializeGeneration("1");
        }
    }

    private void InitializeMajorRevIfRequired(XmlElement itemNode, ItemTypeInfo itemType)
    {
        if (!itemNode.ItemPropertyExists("major_rev"))
        {
            // The first revision comes from the cached item type info, which is fetched before the
            // ids are initialised.
            var firstRevision = _revisions.GetFirstRevision(itemType);
            itemNode.SetItemProperty("major_rev", firstRevision);
            _logger.LogInitializeMajorRev(firstRevision);
        }
    }

    private static void InitializeStateIfRequired(XmlElement itemNode)
    {
        if (!itemNode.ItemPropertyExists("current_state") && !itemNode.ItemPropertyExists("state"))
        {
            // Set only when neither current_state nor state is supplied; an explicit value for
            // either leaves the attribute absent.
            itemNode.SetAttribute("ignoreSetStartLcState", "0");
        }
    }

    private XmlDocument ExecuteMethod(XmlDocument amlRequest, string methodName)
    {
        // The type is resolved by an assembly-qualified name built from the method name, which
        // here is only ever DssSyncAdd or DssSyncUpdate.
        IInternalMethod dssInvoker = _internalMethodsFactory.GetMethodByTypeName($"Aras.Server.Core.{methodName},Aras.Server.Core");
        var xmlResult = BaseXml.CreateNewXMLDocument();

        try
        {
            // The DSS method writes its output into the fresh document rather than returning it.
            dssInvoker.Main(amlRequest, xmlResult, null);
        }
        catch (Exception ex)
        {
            // Errors are traced on the current activity and logged, then rethrown with their
            // original stack, so the caller sees the DSS failure unchanged.
            CwsTraceUtils.TraceError(Activity.Current, ex.Message);
            _logger.LogExecutionError(methodName, ex);

            throw;
        }

        return xmlResult;
    }
}
