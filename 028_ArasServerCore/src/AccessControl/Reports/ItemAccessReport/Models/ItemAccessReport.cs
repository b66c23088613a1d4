/*
 * Root of the item access report, with an empty XML namespace. It gathers the item details, active
 * permission, DAC entries, MAC policies, item methods and source access section, and is the object
 * SerializeToXmlDocument writes into an XmlDocument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ItemAccessReport
{
    [DataMember]
    internal ItemSection ItemSection { get; set; }

    [DataMember]
    internal ActivePermissionSection ActivePermissionSection { get; set; }

    [DataMember]
    internal IEnumerable<ActiveDacPermission> ActiveDacPermissionSection { get; set; }

    [DataMember]
    internal ActiveMacPolicySection ActiveMacPolicySection { get; set; }

    [DataMember]
    internal ItemMethodSection ItemMethodSection { get; set; }

    [DataMember]
    internal SrcAccessInEffectSection SrcAccessInEffectSection { get; set; }
}
