/*
 * Emits a fixed SQL predicate for MacPolicy CurrentItem.HasUserVisibilityPolicyAccess, chosen by
 * the context item type's name: User, Identity or Alias, compared case-insensitively. Each
 * predicate passes when the row's own id appears in @cur_user_id or @identity_list. It also passes
 * when an active user visibility rule, joined through UNIDR_RELATIONSHIP, has a source identity in
 * @identity_list. Any other item type throws NotSupportedException.
 */
using Aras.QueryBuilder;
using System;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class CurrentItemHasUserVisibilityPolicyAccessCodeGenerator : IMethodCodeGenerator
{
    public static MethodDefinition Definition { get; } = new MethodDefinition("MacPolicy.CurrentItem.HasUserVisibilityPolicyAccess");

    public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
    {
        var itemTypeName = context.ItemTypeInfo.Name;
        if (itemTypeName.Equals("User", StringComparison.OrdinalIgnoreCase))

        {
            // CHARINDEX under a binary collation finds the id as an exact, case-sensitive
            // substring of the parameter, and a result above zero means it was found. A User row
            // passes when its id is in @cur_user_id, or when a rule's access identity links to a
            // relationship whose DEPARTURE_ID is the user row.
            return "EXISTS (SELECT * FROM (SELECT CHARINDEX(item.ID COLLATE Latin1_General_BIN2, @cur_user_id) AS ci) sci WHERE sci.ci > 0) OR\r\n" +
                "\tEXISTS (SELECT *\r\n" +
                "\t\tFROM innovator.[UVP_USERVISIBILITYRULE] uvr\r\n" +
                "\t\tINNER JOIN innovator.[UNIDR_RELATIONSHIP] unidr_item ON\r\n" +
                "\t\tunidr_item.DESTINATION_ID = uvr.ACCESS_IDENTITY_ID AND\r\n" +
                "\t\tunidr_item.DR_RELATIONSHIP_ID = 'D54BFC482F8C4FC89E2C44C35479D789' AND\r\n" +
                "\t\tunidr_item.DEPARTURE_ID = item.ID\r\n" +
                "\t\tWHERE uvr.IS_ACTIVE = '1' AND\r\n" +
                "\t\t\tEXISTS (SELECT * FROM (SELECT CHARINDEX(uvr.SOURCE_IDENTITY_ID COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0)\r\n" +
                "\t)";
        }
        else if (itemTypeName.Equals("Identity", StringComparison.OrdinalIgnoreCase))
        {
            // An Identity row also passes when IS_ALIAS is '0'. Otherwise its id must be in
            // @identity_list, or a rule's linked departure row must reach this identity through
            // ALIAS.
            return "(item.IS_ALIAS = '0' OR\r\n" +
                "\tEXISTS (SELECT * FROM (SELECT CHARINDEX(item.ID COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0) OR\r\n" +
                "\tEXISTS (SELECT *\r\n" +
                "\t\tFROM innovator.[UVP_USERVISIBILITYRULE] uvr\r\n" +
                "\t\tINNER JOIN innovator.[UNIDR_RELATIONSHIP] unidr_item ON\r\n" +
                "\t\tunidr_item.DESTINATION_ID = uvr.ACCESS_IDENTITY_ID AND\r\n" +
                "\t\tunidr_item.DR_RELATIONSHIP_ID = 'D54BFC482F8C4FC89E2C44C35479D789'\r\n" +
                "\t\tINNER JOIN innovator.[ALIAS] alias ON\r\n" +
                "\t\talias.SOURCE_ID = unidr_item.DEPARTURE_ID AND\r\n" +
                "\t\talias.RELATED_ID = item.ID\r\n" +
                "\t\tWHERE uvr.IS_ACTIVE = '1' AND\r\n" +
                "\t\t\tEXISTS (SELECT * FROM (SELECT CHARINDEX(uvr.SOURCE_IDENTITY_ID COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0)\r\n" +
                "\t))";
        }
        else if (itemTypeName.Equals("Alias", StringComparison.OrdinalIgnoreCase))
        {
            // An Alias row is checked through its RELATED_ID against @identity_list, and rules are
            // matched on the row's SOURCE_ID.
            return
                "EXISTS (SELECT * FROM (SELECT CHARINDEX(item.RELATED_ID COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0) OR\r\n" +
                "\tEXISTS (SELECT *\r\n" +
                "\t\tFROM innovator.[UVP_USERVISIBILITYRULE] uvr\r\n" +
                "\t\tINNER JOIN innovator.[UNIDR_RELATIONSHIP] unidr_item ON\r\n" +
                "\t\tunidr_item.DESTINATION_ID = uvr.ACCESS_IDENTITY_ID AND\r\n" +
                "\t\tunidr_item.DR_RELATIONSHIP_ID = 'D54BFC482F8C4FC89E2C44C35479D789' AND\r\n" +
                "\t\tunidr_item.DEPARTURE_ID = item.SOURCE_ID\r\n" +
                "\t\tWHERE uvr.IS_ACTIVE = '1' AND\r\n" +
                "\t\t\tEXISTS (SELECT * FROM (SELECT CHARINDEX(uvr.SOURCE_IDENTITY_ID COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0)\r\n" +
                "\t)";
        }

        // This is reached for every item type other than the three names above.
        throw new System.NotSupportedException($"{Definition} is not supported by {itemTypeName}");
    }
}
