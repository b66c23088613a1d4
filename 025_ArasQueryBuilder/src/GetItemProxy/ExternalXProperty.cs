/*
 * Marks an allowed x-property as external, reusing its definition info.
 */
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class ExternalXProperty : AllowedXProperty
	{
		internal ExternalXProperty(AllowedXProperty xProperty)
			: base(xProperty.XPropertyDefinitionInfo)
		{
		}
	}
}
