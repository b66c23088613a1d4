/*
 * Pins how PermissionType converts to and from its column names, which environment attribute names
 * are valid, and the order in which MacPolicy enumerates its conditions.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.PermissionsImplementation;
using Xunit;

namespace Backend.Tests.ArasServerCore.AccessControl;

public class PermissionRulesTests
{
    [Fact]
    public void PermissionColumnNamesConvertBothWays()
    {
        var columns = new[] { "can_get", "can_add", "can_discover", "can_update", "can_delete", "can_change_access" };
        var types = new[] { PermissionType.Get, PermissionType.Add, PermissionType.Discover, PermissionType.Update, PermissionType.Delete, PermissionType.ChangeAccess };
        // Each column name must parse to its type, and each type must convert back to the same
        // name.
        for (int i = 0; i < columns.Length; i++)
        {
            Assert.True(PermissionTypeConvert.TryParse(columns[i], out var parsed));
            Assert.Equal(types[i], parsed);
            Assert.Equal(columns[i], PermissionTypeConvert.ToString(types[i]));
        }
    }

    [Fact]
    public void PermissionNamesAreCaseSensitiveAndNullIsRejected()
    {
        // Only the exact lower-case name parses; a null name answers false rather than throwing.
        Assert.False(PermissionTypeConvert.TryParse("CAN_GET", out _));
        Assert.False(PermissionTypeConvert.TryParse(null, out _));
    }

    [Fact]
    public void PermissionWithoutColumnCannotBeConverted()
    {
        // Access has no permission column, so converting it throws.
        Assert.Throws<NotSupportedException>(() => PermissionTypeConvert.ToString(PermissionType.Access));
    }

    [Fact]
    public void EnvironmentAttributeNamesNeedDollarAndWordCharacters()
    {
        // A valid name is a dollar sign followed by one or more word characters. A bare $, a
        // missing $ or a space fails, and null throws instead of answering false.
        Assert.True(EnvironmentAttributeInfo.IsValidName("$Region_1"));
        Assert.False(EnvironmentAttributeInfo.IsValidName("$"));
        Assert.False(EnvironmentAttributeInfo.IsValidName("Region"));
        Assert.False(EnvironmentAttributeInfo.IsValidName("$Re gion"));
        Assert.Throws<ArgumentNullException>(() => EnvironmentAttributeInfo.IsValidName(null));
    }

    [Fact]
    public void MacPolicyEnumeratesConditionsGetUpdateDeleteDiscoverWarning()
    {
        // The same text serves as each condition's ref id and names, which keeps them apart in the
        // comparison.
        MacCondition Cond(string refId) => new MacCondition(refId, refId, refId, null, "<Item/>");
        var get = Cond("get");
        var update = Cond("update");
        var delete = Cond("delete");
        var discover = Cond("discover");
        // Constructor order is get, update, delete, discover and then the warning condition, here
        // MacCondition.Empty, followed by two empty collections.
        var policy = new MacPolicy("1", "p", null, get, update, delete, discover, MacCondition.Empty, [], []);

        // Enumeration follows the constructor order, including the empty warning condition.
        Assert.Equal(new[] { get, update, delete, discover, MacCondition.Empty }, policy.EnumerateConditions());
    }
}
