/*
 * Id, name and type of an identity reference in the report. It is built either empty, for
 * initializers, or from an IdentityInfo, where the type defaults to "Identity".
 */
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class Identity
{
    internal Identity()
    {
    }

    internal Identity(IdentityInfo identityInfo, string type = "Identity")
    {
        Id = identityInfo.Id;
        Name = identityInfo.Name;
        Type = type;
    }

    [DataMember]
    internal string Id { get; set; }

    [DataMember]
    internal string Name { get; set; }

    [DataMember]
    internal string Type { get; set; }
}
