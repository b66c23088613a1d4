namespace Aras.Utils
{
    /// <summary>
    /// One named value that a client sends with its requests.
    /// </summary>
    internal interface IClientData
    {
        string Name { get; }

        string Value { get; }
    }
}
