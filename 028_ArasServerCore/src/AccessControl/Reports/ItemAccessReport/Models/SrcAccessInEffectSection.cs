/*
 * Names a parent item by id, name and type, together with a disclaimer note, for the report's
 * source-access-in-effect section.
 */
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class SrcAccessInEffectSection
{
    [DataMember]
    public string ParentItemId { get; set; }

    [DataMember]
    public string ParentItemName { get; set; }

    [DataMember]
    public string ParentItemType { get; set; }

    [DataMember]
    public string DisclaimerNote { get; set; }
}
