/*
 * Copies a data set's current row into an item XML element as property nodes. The action only
 * carries the data set, the item type and the target node to the handler. For each column, the
 * handler skips system properties (except managed_by_id), null values and names the item type has
 * no property for. Otherwise it sets the value as the text of the property element built from the
 * property info.
 */
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Workflow
{
	internal sealed class FillNodeWithNonSystemProps : IAction
	{
		public FillNodeWithNonSystemProps(InnovatorDataSet rs, ItemTypeInfo itemType, XmlElement node)
		{
			Rs = rs;
			ItemType = itemType;
			Node = node;
		}
		public InnovatorDataSet Rs { get; }

		public ItemTypeInfo ItemType { get; }

		public XmlElement Node { get; }
	}
	internal sealed class FillNodeWithNonSystemPropsHandler : IActionHandler<FillNodeWithNonSystemProps>
	{
		private readonly ICacheProperties _cacheProperties;
		private readonly ISessionI18nProvider _sessionI18NProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="FillNodeWithNonSystemPropsHandler"/> class.
		/// </summary>
		/// <param name="cacheProperties">The <see name="ICacheProperties"/> instance.</param>
		/// <param name="sessionI18NProvider">The <see name="ISessionI18nProvider"/> instance.</param>
		public FillNodeWithNonSystemPropsHandler(
			ICacheProperties cacheProperties,
			ISessionI18nProvider sessionI18NProvider)
		{
			_cacheProperties = cacheProperties;
			_sessionI18NProvider = sessionI18NProvider;
		}

		public void Invoke(FillNodeWithNonSystemProps action)
		{
			FillNodeWithNonSystemProps(action.Rs, action.ItemType, action.Node);
		}

		private void FillNodeWithNonSystemProps(InnovatorDataSet rs, ItemTypeInfo itemType, XmlElement node)
		{
			// At end of data there is no current row, so the node is left unchanged.
			if (rs.Eof)
			{
				return;
			}

			for (var i = 0; i < rs.FieldCount; i++)
			{
				// Names are lower-cased invariantly, so both the system-property pattern and the
				// property lookup see lowercase names.
				var name = rs.GetName(i).ToLower(CultureInfo.InvariantCulture);
				// managed_by_id is copied even when it matches the system-property pattern.
				if (!Constants.SystemProperties.IsMatch(name) || string.Equals(name, "managed_by_id", System.StringComparison.Ordinal))
				{
					// Null values are skipped, so no property element is created for them.
					var value = rs[i, null]?.ToString();
					if (value != null)
					{
						var propInfo = itemType.GetProperty(_cacheProperties, name);
						if (propInfo != null)
						{
							// Language nodes are requested only when the property has no LangCode;
							// the session i18n context is fetched once per written property.
							var prop = propInfo.XmlElement(node, fillDocFromPropertyInfo: true, useLangNodes: string.IsNullOrEmpty(propInfo.LangCode), i18nContext: _sessionI18NProvider.GetSessionI18nContext());
							prop.InnerText = value;
						}
					}
				}
			}
		}
	}
}
