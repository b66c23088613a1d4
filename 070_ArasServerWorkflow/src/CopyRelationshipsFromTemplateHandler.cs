/*
 * Creates relationship items of a given type for several source items by copying rows from a
 * template. The dictionary maps source ids to their XML elements. Its keys select which template
 * rows are fetched, and each row's source_id picks the element that receives the new relationship.
 * itemPropertyMode decides what is copied: "variable" sets variable and value, "task" sets task,
 * and any other value copies the row's non-system properties through FillNodeWithNonSystemProps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Common;

namespace Aras.Server.Workflow
{
	internal sealed class CopyRelationshipsFromTemplateHandler : IActionHandler<CopyRelationshipsFromTemplate>
	{
		private readonly ICacheProperties _cacheProperties;
		private readonly IErrorLookup _errorLookup;
		private readonly IDatabase _database;
		private readonly ICacheItemType _cacheItemType;
		private readonly IItemTypeModule _itemTypeModule;
		private readonly IActionProcessor _actionProcessor;

		/// <summary>
		/// Initializes a new instance of the <see cref="CopyRelationshipsFromTemplateHandler"/> class.
		/// </summary>
		/// <param name="cacheProperties">The <see name="ICacheProperties"/> instance.</param>
		/// <param name="errorLookup">The <see name="IErrorLookup"/> instance.</param>
		/// <param name="database">The <see name="IDatabase"/> instance.</param>
		/// <param name="cacheItemType">The <see name="ICacheItemType"/> instance.</param>
		/// <param name="itemTypeModule">The <see name="IItemTypeModule"/> instance.</param>
		/// <param name="actionProcessor">The <see name="IActionProcessor"/> instance.</param>
		public CopyRelationshipsFromTemplateHandler(ICacheProperties cacheProperties, IErrorLookup errorLookup, IDatabase database, ICacheItemType cacheItemType, IItemTypeModule itemTypeModule, IActionProcessor actionProcessor)
		{
			_cacheProperties = cacheProperties;
			_errorLookup = errorLookup;
			_database = database;
			_cacheItemType = cacheItemType;
			_itemTypeModule = itemTypeModule;
			_actionProcessor = actionProcessor;
		}

		public void Invoke(CopyRelationshipsFromTemplate action)
		{
			CopyRelationshipsFromTemplate(action.Dictionary, action.TemplateRelationship, action.RelationshipName, action.ItemPropertyMode);
		}

		internal void CopyRelationshipsFromTemplate(Dictionary<string, XmlElement> dictionary, ItemTypeInfo templateRelationship, string relationshipName, string itemPropertyMode)
		{
			// One new document owns every relationship element created in this call.
			XmlDocument doc = BaseXml.CreateNewXMLDocument();
			// The relationship item type is used only by the non-system-property branch.
			ItemTypeInfo itt = _cacheItemType.GetItemType(CriteriaType.Name, relationshipName);

			IInnovatorDataSet rs = _actionProcessor.Process(new GetTemplateItemsToCopyDataSet(templateRelationship, dictionary.Keys.ToArray()));
			// A forward-only walk over the rows; the MoveNext at the end of the body is what
			// advances and ends the loop.
			while (!rs.Eof)
			{
				string relatedId = rs.GetValue<string>("related_id");
				// Throws KeyNotFoundException if a row's source_id is not one of the dictionary's
				// keys.
				XmlElement source = dictionary[rs.GetValue<string>("source_id")];
				XmlElement nd = _itemTypeModule.CreateNewRelationship(relationshipName, source, relatedId, doc);

				// A null sort_order gives a null property value instead of an empty string.
				XmlItem.SetItemProperty(nd, "sort_order", rs["sort_order", null]?.ToString());

				// Matching is ordinal and case-sensitive, so for example "Variable" falls through
				// to the non-system-property branch.
				if (string.Equals(itemPropertyMode, "variable", System.StringComparison.Ordinal))
				{
					XmlItem.SetItemProperty(nd, "variable", rs.GetValue<string>("id"));
					// A missing default_value becomes an empty string, so value is always set in
					// this mode.
					XmlItem.SetItemProperty(nd, "value", rs.GetValue<string>("default_value") ?? string.Empty);
				}
				else if (string.Equals(itemPropertyMode, "task", System.StringComparison.Ordinal))
				{
					XmlItem.SetItemProperty(nd, "task", rs.GetValue<string>("id"));
				}
				else
				{
					// The data set must be the concrete InnovatorDataSet, or this cast throws
					// InvalidCastException. The handler fills the new node from the current row.
					_actionProcessor.Process(
						new FillNodeWithNonSystemProps((InnovatorDataSet)rs, itt, nd));
				}
				rs.MoveNext();
			}
		}
	}
}
