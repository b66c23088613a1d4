/*
 * Reads the request item's all_generations property and returns it as a bool. A missing or empty
 * value gives false.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetAllGenerationsValueHandler : IActionHandler<GetAllGenerationsValue, bool>
    {
        public bool Invoke(GetAllGenerationsValue action)
        {
            XmlElement itemNode = action.Item;
            bool allGenerations = false;
            string allGenerationsValue = XmlItem.GetItemProperty(itemNode, "all_generations");
            // Empty text is skipped so the false default stands rather than being passed to
            // Conversions.ToBoolean.
            if(!string.IsNullOrEmpty(allGenerationsValue))
            {
                allGenerations = Conversions.ToBoolean(allGenerationsValue);
            }
            return allGenerations;
        }
    }
}
