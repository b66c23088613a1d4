/*
 * Reads a typed property value from a data set through reflection, special-casing booleans and
 * marking dates as UTC.
 */
using System;
using System.Reflection;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory.Extensions;

internal static class MacInnovatorDataSetExtensions
{
    public static object GetValueOfType(this IInnovatorDataSet resultDataSet, string propName, Type type)
    {
        if (type == typeof(bool))
        {
            // Booleans are stored as "0"/"1" strings; a missing value defaults to "0", so only "1"
            // gives true.
            return (string)resultDataSet[propName, "0"] == "1";
        }

        // GetValue<T> is closed over the runtime type, since the target type is only known at call
        // time.
        var value = DataSetGetValueMethod
            .MakeGenericMethod(type)
            .Invoke(resultDataSet, new object[] { propName });

        if (value is DateTime dateTime)
        {
            // SpecifyKind relabels the kind without shifting the clock value.
            value = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        return value;
    }

    private static readonly MethodInfo DataSetGetValueMethod = typeof(IInnovatorDataSet).GetMethod(nameof(IInnovatorDataSet.GetValue), new[] { typeof(string) });
}
