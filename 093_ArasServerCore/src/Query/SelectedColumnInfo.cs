namespace Aras.Server.Core
{
	/// <summary>One property a select reads.</summary>
	public class SelectedColumnInfo
	{
		public SelectedColumnInfo(PropertyInfo propertyInfo)
		{
			PropertyInfo = propertyInfo;
		}

		public PropertyInfo PropertyInfo { get; }
	}
}
