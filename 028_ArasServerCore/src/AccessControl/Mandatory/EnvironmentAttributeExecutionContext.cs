namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// Shared by every environment attribute method evaluated in one call.
    /// </summary>
    public sealed class EnvironmentAttributeExecutionContext
    {
    }
}
