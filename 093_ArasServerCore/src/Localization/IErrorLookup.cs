namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// The server's error and message texts by name, with their parameters filled in; a name with
    /// no text gives the name itself.
    /// </summary>
    public interface IErrorLookup
    {
        string Lookup(string name);

        string Lookup(string name, string par1);

        string Lookup(string name, string par1, string par2);

        string Lookup(string name, object par1, string par2, string par3);

        string Lookup(string name, params object[] parameters);
    }
}
