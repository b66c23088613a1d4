namespace Aras.Server.OData
{
    // NOTE: A record is used to simplify the definition of value-based equality.
    // See https://stackoverflow.com/a/64749403/1432237 for more information.
    internal record JSONBuilderOptions(
      bool UseNativeFormatForBoolean,
      bool FormatDateTimeWithTimeOffset,
      string RequestTimeZone)
    {
        /// <summary>
        /// Defaults write booleans non-natively and dates without offsets; equal field values
        /// compare equal to this.
        /// </summary>
        internal static readonly JSONBuilderOptions DefaultOptions = new JSONBuilderOptions(false, false, "UNDEFINED_TIMEZONE_NAME");
    }
}
