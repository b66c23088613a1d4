/*
 * Converts between PermissionType values and their lower-case can_* strings, using one dictionary
 * and its inverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.PermissionsImplementation
{
    internal static class PermissionTypeConvert
    {
        /// <summary>
        /// The default comparer matches keys case-sensitively, so "can_get" parses but "CAN_GET"
        /// does not.
        /// </summary>
        private static readonly IDictionary<string, PermissionType> StringToPermissionTypeMapping =
                new Dictionary<string, PermissionType>
                {
                    { "can_get", PermissionType.Get },
                    { "can_add", PermissionType.Add },
                    { "can_discover", PermissionType.Discover },
                    { "can_update", PermissionType.Update },
                    { "can_delete", PermissionType.Delete },
                    { "can_change_access", PermissionType.ChangeAccess }
                };

        /// <summary>
        /// Static initializers run in textual order, so the forward map must stay declared above
        /// this one, or this line would read null and type initialization would fail. ToDictionary
        /// also needs the six values to stay distinct.
        /// </summary>
        private static readonly IDictionary<PermissionType, string> PermissionTypeToStringMapping =
                StringToPermissionTypeMapping.ToDictionary(x => x.Value, x => x.Key);

        internal static string ToString(PermissionType permissionType)
        {
            // Any value outside the six mapped ones, such as a cast integer, throws
            // NotSupportedException.
            if(!PermissionTypeToStringMapping.TryGetValue(permissionType, out string permissionString))
            {
                throw new NotSupportedException($"PermissionType = '{permissionType}' can not be converted to string");
            }

            return permissionString;
        }

        internal static bool TryParse(string permissionTypeString, out PermissionType permissionType)
        {
            // The out value must be assigned before the short-circuit. A null input returns false
            // without reaching TryGetValue, which rejects null keys.
            permissionType = 0;
            return permissionTypeString is not null && StringToPermissionTypeMapping.TryGetValue(permissionTypeString,out permissionType);
        }
    }
}
