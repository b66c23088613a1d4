namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// The compiled get-value method of an environment attribute: it sets the attribute's value.
    /// Its class takes the server connection and the call context in its constructor.
    /// </summary>
    public interface IEnvironmentAttributeMethod
    {
        void Execute(EnvironmentAttribute attribute, EnvironmentAttributeExecutionContext context);
    }
}
