/*
 * Fetches the ConversionRule item with the given name through a get request on the server
 * connection.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed class GetRuleHandler(IServerConnection iomConnection) : IActionHandler<GetRule, Item>
{
    public Item Invoke(GetRule action)
    {
        const string ConversionRuleType = "ConversionRule";
        var ruleName = action.RuleName;

        var inn = new Innovator(iomConnection);
        var iomRule = inn.newItem(ConversionRuleType, "get");
        // levels 1 asks the get to also return one level of the rule's relationships.
        iomRule.setAttribute("levels", "1");
        iomRule.setProperty("name", ruleName);
        iomRule = iomRule.apply();

        return iomRule;
    }
}
