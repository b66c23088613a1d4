/*
 * One row of the report's method section: a method's id and name, along with an event name and a
 * method type.
 */
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class ItemMethodReportRow
{
    [DataMember]
    public string MethodId { get; set; }

    [DataMember]
    public string MethodName { get; set; }

    [DataMember]
    public string EventName { get; set; }

    [DataMember]
    public string MethodType { get; set; }
}
