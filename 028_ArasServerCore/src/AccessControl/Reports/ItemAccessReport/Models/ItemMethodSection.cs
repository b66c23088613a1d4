/*
 * Holds the report's method rows as a list that serializes under a single element.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ItemMethodSection
{
    [DataMember]
    public List<ItemMethodReportRow> ItemMethodReportRows { get; set; }
}
