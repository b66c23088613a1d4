/*
 * Validates an item attribute after it has been added or updated: Main reads the id from the add
 * or update event arguments, loads the attribute through a database query, and throws one server
 * exception listing the validator's warnings, one per line, if there are any.
 */
using System.Linq;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Mandatory.Validation;

namespace Aras.Server.Core.InternalMethods.AccessControl.Mandatory
{
	internal class ItemAttributeValidation : IInternalMethod
	{
		private readonly FindItemAttributeByIdQuery _itemAttributeQuery;
		private readonly ItemAttributeValidator _itemAttributeValidator;

		public ItemAttributeValidation(
			IErrorLookup errorLookup,
			IDatabase database,
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties)
		{
			_itemAttributeQuery = new FindItemAttributeByIdQuery(database);

			_itemAttributeValidator = new ItemAttributeValidator(
				cacheProperties,
				errorLookup,
				cacheItemType);
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var addEvent = eventData as OnAfterAddEventArgs;
			var updateEvent = eventData as OnAfterUpdateEventArgs;

			var id = addEvent?.Id
				?? updateEvent?.Id;

			var itemAttribute = _itemAttributeQuery.Ask(id);

			var warnings = _itemAttributeValidator.Validate(itemAttribute);

			// An empty warning list means the attribute passed, and Main returns without touching
			// outDom.
			if (warnings.Any())
			{
				throw new InnovatorServerException(string.Join("\r\n", warnings));
			}
		}
	}
}
