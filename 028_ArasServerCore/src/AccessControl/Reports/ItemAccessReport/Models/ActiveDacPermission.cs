/*
 * One entry of the report's DAC section, serialized with an empty XML namespace. It names the root
 * item and its item type, the DAC and the DRF, the root permission, the applied state filter and
 * the team. It also nests the permission section active for this entry.
 */
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ActiveDacPermission
{
    [DataMember]
    internal string RootItemId { get; set; }

    [DataMember]
    internal string RootItemName { get; set; }

    [DataMember]
    internal string RootItemTypeId { get; set; }

    [DataMember]
    internal string RootItemTypeName { get; set; }

    [DataMember]
    internal string DacId { get; set; }

    [DataMember]
    internal string DacName { get; set; }

    [DataMember]
    internal string DrfId { get; set; }

    [DataMember]
    internal string DrfName { get; set; }

    [DataMember]
    internal string RootPermissionId { get; set; }

    [DataMember]
    internal string RootPermissionName { get; set; }

    [DataMember]
    internal string AppliedStateFilter { get; set; }

    [DataMember]
    internal Identity Team { get; set; }

    /// <summary>
    /// This uses the same section type as the report's top-level active permission.
    /// </summary>
    [DataMember]
    internal ActivePermissionSection ActivePermission { get; set; }
}
