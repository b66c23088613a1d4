/*
 * Resolves property nodes in criteria XML against the current item type through the base parser. A
 * node carrying IsPropertyOwnedByExternal or IsPropertyReferenceOwnedByExternal set to "1" is
 * resolved against the external item type and table alias instead. X-property names of the
 * external type are looked up in the external x-property list given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using static Aras.Server.Core.GetItemInternal;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class ExtendedPropertyNodeParser : TwoSidePropertyNodeParser
	{
		private readonly ItemTypeInfo _externalItemTypeInfo;
		private readonly ICollection<PropertyInfo> _externalItemXProperties;
		private readonly string _externalTableAlias;

		public ExtendedPropertyNodeParser(
			IInnovatorDatabase innovatorDatabase,
			ItemTypeInfo itemTypeInfo,
			ICacheProperties cacheProperties,
			II18NHelper i18NHelper,
			ItemTypeInfo externalItemTypeInfo,
			ICollection<PropertyInfo> currentItemXProperties,
			ICollection<PropertyInfo> externalItemXProperties,
			string externalTableAlias)
			: base(innovatorDatabase, itemTypeInfo, cacheProperties, i18NHelper, currentItemXProperties)
		{
			_externalItemTypeInfo = externalItemTypeInfo;
			_externalItemXProperties = externalItemXProperties;
			_externalTableAlias = externalTableAlias;
		}

		public override PropertyReference GetPropertyReference(XmlElement node)
		{
			// A null node yields null instead of reaching the attribute checks.
			if (node == null)
			{
				return null;
			}

			// Any value other than "1", or a missing attribute, falls through to the base parser.
			if (string.Equals(node.GetAttribute("IsPropertyOwnedByExternal"), "1", StringComparison.OrdinalIgnoreCase))
			{
				string propertyName = GetNodeName(node);

				return new PropertyReference
				{
					TableReference = GetTableName(),
					PropertyInfo = GetPropertyInfo(_externalItemTypeInfo.Id, propertyName),
				};
			}

			return base.GetPropertyReference(node);
		}

		private string GetTableName()
		{
			return _externalTableAlias;
		}

		public override PropertyReference GetValuePropertyReference(XmlElement node)
		{
			if (node == null)
			{
				return null;
			}

			// Here the external property name comes from the propertyReference attribute, not the
			// node name.
			if (string.Equals(node.GetAttribute("IsPropertyReferenceOwnedByExternal"), "1", StringComparison.OrdinalIgnoreCase))
			{
				return new PropertyReference
				{
					TableReference = GetTableName(),
					PropertyInfo = GetPropertyInfo(_externalItemTypeInfo.Id, node.GetAttribute("propertyReference")),
				};
			}

			return base.GetValuePropertyReference(node);
		}

		protected override PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName)
		{
			// Item type id and property name are compared ignoring case. SingleOrDefault throws if
			// two external x-properties share a name ignoring case, and no match throws
			// ItemNotFoundException.
			if (string.Equals(itemTypeId, _externalItemTypeInfo.Id, StringComparison.OrdinalIgnoreCase) &&
			    XProperties.IsXPropertyName(propertyName))
			{
				var xPropertyInfo = _externalItemXProperties
					.SingleOrDefault(propInfo => string.Equals(propInfo.Name, propertyName, StringComparison.OrdinalIgnoreCase));
				if (xPropertyInfo == null)
				{
					throw new ItemNotFoundException();
				}
				return xPropertyInfo;
			}

			return base.GetPropertyInfo(itemTypeId, propertyName);
		}
	}
}
