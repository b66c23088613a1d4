/*
 * Declares a fixed polymorphic item type permission whose settings are all constant overrides; the
 * behaviour comes from the base class, and the constructor only forwards its dependencies.
 */
using System;
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.RoleBased;

/// <summary>
/// Fixed polymorphic permission for LORRELINItems. Its function is regenerated together with
/// GetLORRELINItem, and rows are selected by CONFIG_ID.
/// </summary>
internal class LorrelinItemsPolymorphicItemTypePermission
    : PolymorphicItemTypeWithRegenerateFunctionPermission
{
    public override string Name { get; } = "LORRELINItems";
    /// <summary>
    /// The instance data value is a separate constant from Name and is not derived from it.
    /// </summary>
    public override string InstanceData { get; } = "SSVCITEMS";
    /// <summary>
    /// Exactly one dependent function is listed, and its second tuple element is an empty list.
    /// </summary>
    public override List<ValueTuple<string, List<string>>> DependentFunctionInfos { get; } = new() { new("GetLORRELINItem", new List<string>()) };
    public override string ConditionProperty { get; } = "CONFIG_ID";

    /// <summary>
    /// Each dependency is passed to the base class unchanged; this class keeps no fields of its
    /// own.
    /// </summary>
    internal LorrelinItemsPolymorphicItemTypePermission(
        ItemTypeInfo itemType,
        IDatabase database,
        ISqlFunctionHelper sqlFunctionHelper,
        ICacheItemType cacheItemType,
        ICacheProperties cacheProperties,
        IXProperties xProperties,
        ICachePermissions cachePermissions,
        IServerConnection serverConnection,
        IErrorLookup errorLookup
        ) : base(
        itemType,
        database,
        sqlFunctionHelper,
        cacheItemType,
        cacheProperties,
        xProperties,
        cachePermissions,
        serverConnection,
        errorLookup)
    {
    }
}
