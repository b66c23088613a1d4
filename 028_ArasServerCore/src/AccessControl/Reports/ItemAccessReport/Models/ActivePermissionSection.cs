/*
 * Names a permission by name and id and lists its accesses in two groups, system and team; it is
 * used both at the report's top level and in each DAC entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ActivePermissionSection
{
    [DataMember]
    internal string Name { get; set; }

    [DataMember]
    internal string Id { get; set; }

    [DataMember]
    internal IEnumerable<Access> SystemAccesses { get; set; }

    [DataMember]
    internal IEnumerable<Access> TeamAccesses { get; set; }
}
