namespace Aras.ConversionFramework.TaskProcessing
{
    /// <summary>
    /// Names the temporary folder a conversion task works in.
    /// </summary>
    internal interface ITempFolderService
    {
        string GetUniqueFolderName(string taskId);
    }
}
