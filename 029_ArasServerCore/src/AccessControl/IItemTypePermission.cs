/*
 * Contract for one item type's permission setup. Flags tell whether token protection, domain and
 * mandatory access control apply, and setters accept derived relationship and MAC policy data. The
 * object yields secured and token-protected function definitions, names its dependencies and may
 * supply an after-regeneration callback.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl
{
    internal interface IItemTypePermission
    {
        bool IsTokenProtected { get; }
        bool IsDomainAccessControlSupported { get; }
        bool IsMandatoryAccessControlSupported { get; }

        void SetDomainAccessControl(IEnumerable<DerivedRelationshipInfo> derivedRelationshipInfos);
        void SetMandatoryAccessControlPolicies(IEnumerable<MacPolicy> policies);

        string Name { get; }
        string InstanceData { get; }
        IReadOnlyCollection<string> DependsOn { get; }

        SecuredFunction GetSecuredFunction(bool isAllExists);
        TokenProtectedFunction GetTokenProtectedFunction();
        Action<IDictionary<string, string>> OnAfterRegenerateSecuredFunction { get; }
    }
}
