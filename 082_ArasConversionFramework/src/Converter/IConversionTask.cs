namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// Represents the conversion task.
    /// </summary>
    public interface IConversionTask
    {
        /// <summary>
        /// Gets the file id that should be converted.
        /// </summary>
        /// <value>
        /// The file id that should be converted.
        /// </value>
        string FileID { get; }

        /// <summary>
        /// Gets the user data that need for the conversion.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        /// <remarks>
        /// What kind of data is stored in this string depends on converter algorithm
        /// and should be checked by converter algorithm using try-catch.
        /// </remarks>
        string UserData { get; }
    }
}
