namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// The values of the database's Variable items by name.
    /// </summary>
    public interface IInnovatorVariables
    {
        /// <summary>Null when the variable is not set.</summary>
        string GetVariableValue(string name);

        string GetVariableValue(string name, string defaultValue);

        /// <summary>A null databaseId means the current database; found tells whether the variable is set.</summary>
        string GetVariableValue(string name, string databaseId, string defaultValue, out bool found);
    }
}
