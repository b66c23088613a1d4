/*
 * Helpers that read typed values from an IInnovatorDataSet row by column name and join column
 * names for the cache select statements.
 */
using System.Collections.Generic;
using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Cache
{
  internal static class Utils
  {
    internal const string DbColumnNameId = "id";
    internal static string GetStringPropertyFromDb(string propertyFieldNameInDb, IInnovatorDataSet rs)
    {
      object obj = rs[propertyFieldNameInDb];
      // DBNull becomes an empty string; any other value is cast to string, so a non-string column
      // throws InvalidCastException.
      return obj is DBNull ? string.Empty : (string)obj;
    }

    /// <summary>
    /// Returns defaultValue only when the read throws ArgumentNullException; other exceptions
    /// propagate, and DBNull still gives an empty string.
    /// </summary>
    internal static string GetStringPropertyFromDbOrDefaultValue(string propertyFieldNameInDb, IInnovatorDataSet rs, string defaultValue)
    {
      try
      {
        var propertyValue = GetStringPropertyFromDb(propertyFieldNameInDb, rs);
        return propertyValue;
      }
      catch (ArgumentNullException)
      {
        return defaultValue;
      }
    }

    internal static DateTime GetDatePropertyFromDb(string propertyFieldNameInDb, IInnovatorDataSet rs)
    {
      DateTime relationshipFamilyModifiedOn = Convert.ToDateTime(rs[propertyFieldNameInDb], CultureInfo.InvariantCulture);
      return relationshipFamilyModifiedOn;
    }

    internal static string GetPropertyNamesForSqlSelect(List<string> propertyNames)
    {
      // For ["id", "name"] this returns "id, name"; an empty list returns an empty string.
      return string.Join(", ", propertyNames);
    }
  }
}
