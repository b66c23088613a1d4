/*
 * An immutable holder that pairs a selected property name with its SQL text and the .NET type of
 * its value.
 */
using System;

namespace Aras.Server.Core
{
  internal class MacDerivedAttributeInfo
  {
    public string SelectedProperty { get; }

    public string Sql { get; }

    public Type PropertyType { get; }

    public MacDerivedAttributeInfo(string selectedProperty, string sql, Type propertyType)
    {
      SelectedProperty = selectedProperty;
      Sql = sql;
      PropertyType = propertyType;
    }
  }
}
