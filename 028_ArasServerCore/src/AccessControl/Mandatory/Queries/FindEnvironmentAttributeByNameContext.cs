namespace Aras.Server.Core.AccessControl.Mandatory.Queries
{
    /// <summary>
    /// Asks for the environment attribute with the given name.
    /// </summary>
    internal class FindEnvironmentAttributeByNameContext
    {
        public string Name { get; }

        public FindEnvironmentAttributeByNameContext(string name)
        {
            Name = name;
        }
    }
}
