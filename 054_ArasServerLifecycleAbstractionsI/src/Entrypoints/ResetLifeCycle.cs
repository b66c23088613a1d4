/*
 * Mediator action with no typed reply that carries input and output XML documents plus reset
 * settings: a reset type, a temporary flag and whether to get the item.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;

[ItemAction("resetLifecycle")]
[SoapAction("ResetLifeCycle")]
public sealed record ResetLifeCycle(XmlDocument InDom, XmlDocument OutDom, ResetDefaultLifecycleInfo.LifecycleResetType ResetType, bool TemporaryFlag, bool DoGetItem) : IAction
{
    /// <summary>
    /// Used when only the two documents are given: ResetType gets the enum's default value,
    /// TemporaryFlag is false and DoGetItem is true.
    /// </summary>
    public ResetLifeCycle(XmlDocument InDom, XmlDocument OutDom)
        : this(InDom, OutDom, default, false, true)
    {
    }
}
