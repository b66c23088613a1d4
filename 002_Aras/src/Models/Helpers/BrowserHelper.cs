/*
 * Maps browser codes to BrowserType values, and BrowserType values to CSS class names for input
 * images.
 */
using System;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;

namespace Models.Helpers
{
  public static class BrowserHelper
  {

    /// <summary>
    /// This method returns css class for an input image of given size 
    /// for current browser
    /// </summary>
    /// <param name="browserType">The current browser</param>
    /// <param name="isCalendar">Indicates that the class is for the calendar</param>
    /// <returns>String with the class</returns>
    public static string GetClassForInputImage(BrowserType browserType, bool isCalendar)
    {
      switch (browserType)
      {
        case BrowserType.IE:
          // Calendar images get two space-separated classes; for example, IE with isCalendar true
          // gives "sys_f_input_image_ie sys_f_input_image_calendar_ie".
          return "sys_f_input_image_ie" + (isCalendar ? " sys_f_input_image_calendar_ie" : string.Empty);
        case BrowserType.ED:
          return "sys_f_input_image_ed" + (isCalendar ? " sys_f_input_image_calendar_ed" : string.Empty);
        case BrowserType.FF:
          return "sys_f_input_image_ff" + (isCalendar ? " sys_f_input_image_calendar_ff" : string.Empty);
        case BrowserType.CH:
          return "sys_f_input_image_ch" + (isCalendar ? " sys_f_input_image_calendar_ch" : string.Empty);
        // Unknown and any other value get no class.
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Converts a string to according enum value.
    /// </summary>
    /// <param name="browserCode">The string value of a browser code.</param>
    /// <returns><see cref="BrowserType"/> value.</returns>
    public static BrowserType ToBrowserType(string browserCode)
    {
      if (browserCode == null)
      {
        throw new ArgumentNullException(nameof(browserCode));
      }

      // Matching ignores case, so "ch" and "Ch" both give CH. Any unlisted code, including an
      // empty string, gives Unknown instead of throwing.
      switch (browserCode.ToUpperInvariant())
      {
        case "IE":
          return BrowserType.IE;

        case "FF":
          return BrowserType.FF;

        case "CH":
          return BrowserType.CH;

        case "ED":
          return BrowserType.ED;

        default:
          return BrowserType.Unknown;
      }
    }
  }
}
