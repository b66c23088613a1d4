using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Runs AML get queries and item reads for the server's handlers.
	/// </summary>
	public interface IGetItem
	{
		/// <summary>Runs the get query in inDom; the SOAP answer (result or fault) goes to outDom.</summary>
		void GetItem(XmlDocument inDom, XmlDocument outDom);

		/// <summary>Runs the get query and answers with the SOAP response document.</summary>
		XmlDocument GetItem(XmlDocument inDom);

		/// <summary>Runs the get query with its property conditions, as the AML GET endpoint asks.</summary>
		XmlDocument GetItemWithPropertyConditions(XmlDocument inDom);

		/// <summary>Gets the items of the named type whose criteria property matches, selecting the given properties.</summary>
		XmlDocument GetItemByCriteria(string itemTypeName, CriteriaType criteriaType, string criteria, string select);

		/// <summary>Gets the items of the type with those ids as a SOAP answer; a null select reads every property.</summary>
		XmlDocument GetItem(ItemTypeInfo itemType, string[] idlist, string select, string orderBy, string levels, string language);

		/// <summary>Puts the items of the type with those ids, as a SOAP answer, into outDom.</summary>
		void FillItem(ItemTypeInfo itemType, IList<string> idlist, string select, string orderBy, string levels, string language, string serverEvents, XmlDocument outDom);

		/// <summary>Gets one item of the named type by id into outDom; a null select reads every property.</summary>
		void GetSingleItem(string itemTypeName, string id, string select, XmlDocument outDom);

		/// <summary>Runs the get of one Item element into outDom.</summary>
		void GetItem_Implementation(XmlElement item, bool checkPermissions, int levels, int maxRecords, bool resultOnly, XmlDocument outDom);

		/// <summary>The given columns of the item with that id, read from its table.</summary>
		IInnovatorDataSet GetItemInfoFromDatabaseById(ItemTypeInfo itemType, IEnumerable<string> properties, string id);

		/// <summary>The given columns of the items matching the criteria, read from their table.</summary>
		IInnovatorDataSet GetItemInfoFromDatabase(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria);

		/// <summary>The given columns of the items matching the criteria that the current user may get.</summary>
		IInnovatorDataSet GetItemInfoFromDatabaseWithPermissionsCheck(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria);

		/// <summary>
		/// The select the get of the Item element would run, in FromTables with its parameters, without
		/// running it; unless ignorePermissions, it reads only the rows the current user has permissionType on.
		/// </summary>
		QueryDataInfo GetSelectSql(ItemTypeInfo itemType, XmlElement item, bool ignorePermissions, bool countOnly, string permissionType);
	}
}
