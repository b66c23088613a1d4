/*
 * One row of access rights in the report: the identity, an optional role, and the five Can flags
 * plus the warning flag, all copied from an AccessInfo.
 */
using System.Runtime.Serialization;

namespace Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

[DataContract(Namespace = "")]
internal class Access
{
    /// <summary>
    /// accessInfo must not be null, because every flag is read from it; identity and role may be
    /// left null.
    /// </summary>
    internal Access(
        AccessInfo accessInfo,
        Identity identity = null,
        Identity role = null)
    {
        Identity = identity;
        Role = role;
        CanChangeAccess = accessInfo.CanChangeAccess;
        CanDelete = accessInfo.CanDelete;
        CanDiscover = accessInfo.CanDiscover;
        CanGet = accessInfo.CanGet;
        CanUpdate = accessInfo.CanUpdate;
        ShowPermissionsWarning = accessInfo.ShowPermissionsWarning;
    }

    [DataMember]
    internal Identity Identity { get; set; }

    /// <summary>
    /// With EmitDefaultValue false, a null Role is left out of the XML, so rows without a role
    /// carry no empty Role element.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    internal Identity Role { get; set; }

    [DataMember]
    internal bool CanGet { get; set; }

    [DataMember]
    internal bool CanUpdate { get; set; }

    [DataMember]
    internal bool CanDiscover { get; set; }

    [DataMember]
    internal bool CanChangeAccess { get; set; }

    [DataMember]
    internal bool CanDelete { get; set; }

    [DataMember]
    internal bool ShowPermissionsWarning { get; set; }
}
