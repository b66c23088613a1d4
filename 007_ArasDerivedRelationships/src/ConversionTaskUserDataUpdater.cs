/*
 * Reads the added and removed counts from an event handler result and inserts them as elements
 * into the conversion task's user data, just before its closing Item tag.
 */
using Aras.ConversionFramework.Models;
using Aras.IOM;

namespace Aras.DerivedRelationships;

/// <summary>
/// Conversion Task userData updater.
/// </summary>
internal static class ConversionTaskUserDataUpdater
{
    /// <summary>
    /// Updates ConversionTaskEventHandler's userData.
    /// </summary>
    /// <param name="resultItem">Event handler result item.</param>
    /// <param name="conversionTask">Conversion task object.</param>
    internal static void UpdateConversionTaskUserData(Item resultItem, ConversionTask conversionTask)
    {
        string result = resultItem.getResult();
        // A null or empty result, or one without "added_count:", leaves the user data unchanged.
        if (string.IsNullOrEmpty(result) || !result.Contains("added_count:", StringComparison.InvariantCultureIgnoreCase))
        {
            return;
        }

        // Expects a result such as "added_count:5;removed_count:2". With both labels removed
        // case-insensitively this becomes "5;2", which splits into ["5", "2"].
        string[] addedAndRemovedCount = result.Replace("added_count:", string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("removed_count:", string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Split(";");
        string addedAndRemovedCountUserData = $"<added_count>{addedAndRemovedCount[0]}</added_count>" + Environment.NewLine +
                $"\t\t<removed_count>{addedAndRemovedCount[1]}</removed_count>";
        // Replace inserts the two count elements before every "</Item>" in UserData; the template
        // used by the conversion task command contains one.
        conversionTask.UserData = conversionTask.UserData.Replace("</Item>", "\t" + addedAndRemovedCountUserData + Environment.NewLine + "\t</Item>");
    }
}
