/*
 * Context carrying a single item attribute id, stored without checks.
 */
namespace Aras.Server.Core.AccessControl.Mandatory.Queries
{
    internal sealed class FindAttributeDefinitionsByItemAttributeContext
    {
        public FindAttributeDefinitionsByItemAttributeContext(string itemAttributeId)
        {
            this.ItemAttributeId = itemAttributeId;
        }
		
        public string ItemAttributeId { get; }
    }
}
