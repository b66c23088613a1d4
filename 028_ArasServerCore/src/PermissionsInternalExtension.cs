using System;
using System.Globalization;

namespace Aras.Server.Core
{
    /// <summary>Helpers of the permission checks: access type names and the secured function call.</summary>
    internal static class PermissionsInternalExtension
    {
        /// <summary>The permission type of an access type name such as can_get; an unknown name throws.</summary>
        public static PermissionType StringToPermissionType(string accessType)
        {
            return PermissionsImplementation.PermissionTypeConvert.TryParse(accessType, out var permissionType)
                ? permissionType
                : throw new ArgumentException("'" + accessType + "' is not an access type.", nameof(accessType));
        }

        /// <summary>
        /// The call of the secured function of the item type's table (same name, schema secured)
        /// with its six arguments as placeholders {0}..{5}: permission type, identity list, identity
        /// list id, user id, permissions granting can_get and environment attributes.
        /// "[innovator].[PART]" gives "[secured].[PART]({0}, {1}, {2}, {3}, {4}, {5})".
        /// </summary>
        public static string GetSecuredFunctionTemplate(string tableName)
        {
            string functionName = tableName.Substring(tableName.IndexOf('.', StringComparison.Ordinal) + 1);
            return string.Format(CultureInfo.InvariantCulture, "[secured].{0}({{0}}, {{1}}, {{2}}, {{3}}, {{4}}, {{5}})", functionName);
        }
    }

    internal static class FailedPermissionDetailsFactory
    {
        public static FailedPermissionDetails Create(PermissionType permissionType, ItemTypeInfo itemType, System.Collections.Generic.IList<string> failedIds)
        {
            return new FailedPermissionDetails(permissionType, itemType.Name, failedIds);
        }
    }

    /// <summary>The data type ids of properties the access control treats apart.</summary>
    internal static class CovDataTypeId
    {
        /// <summary>A property holding a function protection token makes its item type token protected.</summary>
        public const InnovatorDataType Token = InnovatorDataType.Token;
    }
}
