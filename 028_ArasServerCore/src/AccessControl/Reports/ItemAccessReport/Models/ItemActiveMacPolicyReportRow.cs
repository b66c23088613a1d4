/*
 * One MAC policy row with an id, name and description; DataContractSerializer writes all three
 * members despite their differing visibility.
 */
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ItemActiveMacPolicyReportRow
{
    [DataMember]
    public string Id { get; set; }

    [DataMember]
    internal string Name { get; set; }

    [DataMember]
    internal string Description { get; set; }
}
