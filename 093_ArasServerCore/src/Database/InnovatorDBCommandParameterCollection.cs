using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>
	/// One named value of a SQL command, with the property data type it is sent as.
	/// </summary>
	public class InnovatorDBCommandParameter
	{
		public InnovatorDBCommandParameter(string name, InnovatorDataType dataType, object value)
		{
			Name = name;
			DataType = dataType;
			Value = value;
		}

		/// <summary>A table-valued parameter: value is a DataTable of the user-defined table type typeName.</summary>
		public InnovatorDBCommandParameter(string name, InnovatorDataType dataType, string typeName, object value) : this(name, dataType, value)
		{
			TypeName = typeName;
		}

		public string Name { get; set; }

		/// <summary>The user-defined table type of a Structured parameter.</summary>
		public string TypeName { get; }

		public InnovatorDataType DataType { get; }

		public object Value { get; set; }
	}

	/// <summary>
	/// The parameters of one SQL command, in the order they were added.
	/// </summary>
	public class InnovatorDBCommandParameterCollection : List<InnovatorDBCommandParameter>
	{
		public InnovatorDBCommandParameterCollection()
		{
		}

		/// <summary>Starts with the parameters of the criteria's clause.</summary>
		public InnovatorDBCommandParameterCollection(ItemCriteria criteria)
		{
			Add(criteria);
		}

		public void Add(ItemCriteria criteria)
		{
			AddRange(criteria.Parameters);
		}

		/// <summary>The parameter of that name, or null.</summary>
		public InnovatorDBCommandParameter this[string name] => Find(p => p.Name == name);

		/// <summary>Answers the collection, so adds can be chained.</summary>
		public InnovatorDBCommandParameterCollection Add(string name, InnovatorDataType dataType, object value)
		{
			Add(new InnovatorDBCommandParameter(name, dataType, value));
			return this;
		}

		/// <summary>Adds the value under "@" + baseName and the first free number; answers that name.</summary>
		public string AddUnique(string baseName, InnovatorDataType dataType, object value)
		{
			int i = 0;
			while (this["@" + baseName + i.ToString(System.Globalization.CultureInfo.InvariantCulture)] != null)
				i++;
			string name = "@" + baseName + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
			Add(name, dataType, value);
			return name;
		}

		/// <summary>The constants a query may take as parameters.</summary>
		public enum ConstantParams
		{
			Zero,
			One,
		}

		/// <summary>Adds the constant's parameter unless the collection holds it; answers its name.</summary>
		public string AddConstantIfNeed(ConstantParams constant)
		{
			string name = constant == ConstantParams.One ? "@const_one" : "@const_zero";
			if (this[name] == null)
				Add(name, InnovatorDataType.Boolean, constant == ConstantParams.One ? "1" : "0");
			return name;
		}
	}
}
