/*
 * Resolves a ForumSearch to the items its saved search finds. The request id gives the
 * ForumSearch, whose related_id gives the SavedSearch. That search's criteria AML is validated and
 * applied, and the ids found are sent with the search's item type to the VC_GetItemsForAggregation
 * method, whose result becomes the response. One ItemMethod is reused, with each Invoke reloading
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
	internal sealed class GetForumSearchItemsHandler : IActionHandler<GetForumSearchItemsAction>
	{
		private readonly IErrorLookup _errorLookup;
		private readonly ItemMethod _itemMethod;

		private class ItemMethod : Item
		{
			private readonly IErrorLookup _errorLookup;

			public IRequestXmlValidator ItemActionAnalysisRequestXmlValidator { get; set; }
			public IRequestXmlValidator ItemAnalysisRequestXmlValidator { get; set; }
			
			public ItemMethod(IServerConnection arg, IErrorLookup errorLookup) : base(arg)
			{
				_errorLookup = errorLookup;
			}

			/// <summary>
			/// Fetch errors throw with the error-lookup text followed by the server's error string.
			/// </summary>
			public Item MethodCode()
			{
				string id = this.getID();
				if (string.IsNullOrEmpty(id)) {
					throw new Exception(_errorLookup.Lookup("LORRELIN_GetForumSearchIdNotSet"));
				}

				Item forumSearch = GetForumSearch(id);

				Item savedSearch = GetSavedSearch(forumSearch.getProperty("related_id"));

				Item items = ApplyCriteria(savedSearch.getProperty("criteria"));

				return GetAggregationForItems(savedSearch.getProperty("itname"), items);
			}

			private Item GetAggregationForItems(string type, Item items)
			{
				var item = this.newItem("Method", "VC_GetItemsForAggregation");
				
				var resultItem = this.newItem(type);
				// The ids are joined into one "in" condition; for example, ids A and B give "A,B".
				// An empty result gives an empty list.
				resultItem.setProperty("id", string.Join(",", getListOfIds(items)));
				resultItem.setPropertyAttribute("id", "condition", "in");

				item.addRelationship(resultItem);
				
				return item.apply();
			}

			private static List<string> getListOfIds(Item items)
			{
				var ids = new List<string>();

				var l = items.getItemCount();
				for (var i = 0; i < l; i++) {
					ids.Add(items.getItemByIndex(i).getID());
				}

				return ids;
			}

			/// <summary>
			/// The criteria are wrapped in an AML element and must pass both validators before
			/// apply.
			/// </summary>
			private Item ApplyCriteria(string criteria)
			{
				var item = this.newItem(string.Empty, string.Empty);
				item.loadAML(string.Format(CultureInfo.InvariantCulture, "<AML>{0}</AML>", criteria));
				
				ItemActionAnalysisRequestXmlValidator.Validate(item.dom);
				ItemAnalysisRequestXmlValidator.Validate(item.dom);

				item = item.apply();
				// An empty result is returned without the error check. Any other error throws.
				if (!item.isEmpty()) {
					ProcessResult(item);
				}

				return item;
			}

			private void ProcessResult(Item item)
			{
				if (item.isError()) {
					throw new Exception(_errorLookup.Lookup("LORRELIN_GetForumSearchItems") + item.getErrorString());
				}
			}

			private Item GetSavedSearch(string id)
			{
				Item item = this.newItem("SavedSearch", "get");
				item.setID(id);

				item = item.apply();
				ProcessResult(item);

				return item;
			}

			private Item GetForumSearch(string id)
			{
				Item item = this.newItem("ForumSearch", "get");
				item.setID(id);

				item = item.apply();
				ProcessResult(item);

				return item;
			}
		}

		public GetForumSearchItemsHandler(IErrorLookup errorLookup, IServerConnection serverConnection, IXmlValidatorFactory xmlValidatorFactory)
		{
			_errorLookup = errorLookup;
			
			// The validators are set after construction but before any MethodCode call needs them.
			_itemMethod = new ItemMethod(serverConnection, _errorLookup);
			_itemMethod.ItemAnalysisRequestXmlValidator = xmlValidatorFactory.CreateRequestXmlValidator();
			_itemMethod.ItemActionAnalysisRequestXmlValidator = xmlValidatorFactory.CreateActionRequestXmlValidator(string.Empty, "get");
		}

		public void Invoke(GetForumSearchItemsAction action)
		{
			var inputDom = action.InDom;
			var outDom = action.OutDom;

			XmlElement requestItem = Soap.GetNotNullRequestItem(inputDom, _errorLookup);

           
			_itemMethod.loadAML(requestItem.OuterXml);

			Item newItem = _itemMethod.MethodCode();

			outDom.LoadXml(newItem.dom.OuterXml);
		}
	}
}
