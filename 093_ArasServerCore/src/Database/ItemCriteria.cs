using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>How the criteria were given.</summary>
	public enum ItemCriteriaType
	{
		Id,
		IdList,
		WhereClause,
		SqlClause,
	}

	/// <summary>
	/// A condition that a column holds one of the given ids, as SQL text with one parameter per id,
	/// or the where clause of a request item. Without a column, the one id's parameter to compare a
	/// column with, or the rows of the ids (a column ID) to join as a row source (SqlClause).
	/// </summary>
	public class ItemCriteria
	{
		private readonly string _columnName;
		private readonly IList<string> _ids;

		public ItemCriteria(IErrorLookup errorLookup, string columnName, string id)
			: this(errorLookup, columnName, new[] { id })
		{
			CriteriaType = ItemCriteriaType.Id;
		}

		public ItemCriteria(IErrorLookup errorLookup, string columnName, IList<string> ids)
		{
			foreach (string id in ids)
			{
				if (string.IsNullOrEmpty(id))
					throw new InnovatorServerException(errorLookup.Lookup("ItemCriteria_EmptyId", columnName));
			}
			_columnName = columnName;
			_ids = ids;
			CriteriaType = columnName == null && ids.Count > 1 ? ItemCriteriaType.SqlClause : ItemCriteriaType.IdList;
			CriteriaValue = string.Join(",", ids);
		}

		/// <summary>The item's id attribute, else its comma-separated idlist, else its where clause.</summary>
		public ItemCriteria(IErrorLookup errorLookup, string columnName, XmlElement item)
			: this(errorLookup, columnName, item.HasAttribute("id") ? new[] { item.GetAttribute("id") }
				: item.HasAttribute("idlist") ? item.GetAttribute("idlist").Split(',') : new string[0])
		{
			if (item.HasAttribute("id"))
				CriteriaType = ItemCriteriaType.Id;
			else if (!item.HasAttribute("idlist") && item.HasAttribute("where"))
			{
				CriteriaType = ItemCriteriaType.WhereClause;
				CriteriaValue = item.GetAttribute("where");
			}
		}

		public ItemCriteriaType CriteriaType { get; }

		/// <summary>The id, the comma-separated ids or the where clause.</summary>
		public string CriteriaValue { get; }

		/// <summary>The placeholders are this name followed by 0, 1, ...; the same ids give the same clause.</summary>
		public string ParamName { get; set; } = "@crit";

		public string SqlClause
		{
			get
			{
				if (CriteriaType == ItemCriteriaType.WhereClause)
					return CriteriaValue;
				// No ids match no row.
				if (_ids.Count == 0)
					return "1=0";
				var names = new List<string>();
				for (int i = 0; i < _ids.Count; i++)
					names.Add(ParamName + i.ToString(CultureInfo.InvariantCulture));
				if (_columnName == null)
					return names.Count == 1 ? names[0] : "(SELECT " + string.Join(" AS ID UNION ALL SELECT ", names) + " AS ID)";
				return _columnName + " IN (" + string.Join(",", names) + ")";
			}
		}

		/// <summary>The values the clause's placeholders stand for.</summary>
		public InnovatorDBCommandParameterCollection Parameters
		{
			get
			{
				var parameters = new InnovatorDBCommandParameterCollection();
				if (CriteriaType != ItemCriteriaType.WhereClause)
				{
					for (int i = 0; i < _ids.Count; i++)
						parameters.Add(ParamName + i.ToString(CultureInfo.InvariantCulture), InnovatorDataType.String, _ids[i]);
				}
				return parameters;
			}
		}
	}
}
