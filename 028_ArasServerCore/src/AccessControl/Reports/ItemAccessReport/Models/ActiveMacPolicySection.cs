/*
 * Wraps the MAC policy rows so they serialize as one element with an empty XML namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ActiveMacPolicySection
{
    [DataMember]
    internal IEnumerable<ItemActiveMacPolicyReportRow> ItemActiveMacPolicyReportRows { get; set; }
}
