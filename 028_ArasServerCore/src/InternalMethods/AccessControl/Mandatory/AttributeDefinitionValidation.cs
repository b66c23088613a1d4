/*
 * Validates an item attribute definition after it has been added or updated. The constructor
 * builds a query that loads a definition by id, and a validator from the caches, the error lookup
 * and the implementation query helpers. Main takes the id from the event arguments, loads the
 * definition and runs the validator, then turns any warnings into one server exception.
 */
using System.Linq;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Mandatory.Validation;

namespace Aras.Server.Core.InternalMethods.AccessControl.Mandatory
{
	internal class AttributeDefinitionValidation : IInternalMethod
	{
		private readonly AttributeDefinitionValidator _itemAttributeDefinitionValidator;
		private readonly IQuery<string, ItemAttributeDefinitionInfo> _findItemAttributeDefinitionByIdQuery;

		public AttributeDefinitionValidation(
			IErrorLookup errorLookup,
			IDatabase database,
			ICacheProperties cacheProperties,
			ICacheItemType cacheItemType,
			ICachePermissions cachePermissions,
			IImplementationQueryParser implementationQueryParser,
			IItemAttributeDefinitionDrImplementationQueryValidator implementationQueryValidator)
		{
			_itemAttributeDefinitionValidator = new AttributeDefinitionValidator(
				cacheProperties,
				cacheItemType,
				cachePermissions,
				errorLookup,
				implementationQueryParser,
				implementationQueryValidator);

			_findItemAttributeDefinitionByIdQuery = new FindItemAttributeDefinitionByIdQuery(database);
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			// Only add and update event arguments carry the id; for any other eventData both casts
			// give null, so id is null and is passed to the query as is.
			var addEvent = eventData as OnAfterAddEventArgs;
			var updateEvent = eventData as OnAfterUpdateEventArgs;

			var id = addEvent?.Id
				?? updateEvent?.Id;

			var itemAttributeDefinition = _findItemAttributeDefinitionByIdQuery.Ask(id);

			var warnings = _itemAttributeDefinitionValidator.Validate(itemAttributeDefinition);

			if (warnings.Any())
			{
				throw new InnovatorServerException(string.Join("\r\n", warnings));
			}
		}
	}
}
