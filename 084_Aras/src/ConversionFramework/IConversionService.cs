namespace Aras.ConversionFramework
{
    /// <summary>
    /// Runs one conversion task sent by the server.
    /// </summary>
    internal interface IConversionService
    {
        /// <summary>
        /// Converts the files of the task given as AML. In non-blocking mode the task is queued
        /// and an empty collection is returned at once.
        /// </summary>
        FileConversionResultCollection Convert(string taskAML);
    }
}
